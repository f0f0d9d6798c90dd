using System.Drawing;
using System.Windows.Forms;

namespace IxleVia {
    /// <summary>
    /// "New version available" dialog of VelnotoUpdateManager. Forced (before export, import, getsession): the user
    /// is told the update is needed and it runs after OK. Otherwise the user picks Yes (update now) or No (not now).
    /// </summary>
    public class UpdateConfirm : Form {
        public UpdateConfirm(bool forced) {
            Text = "Velnoto update";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 130);

            Label message = new Label {
                Location = new Point(15, 15),
                Size = new Size(390, 60),
                Text = forced
                    ? "A new version of Velnoto is available and is required to continue. It will be downloaded and installed now."
                    : "A new version of Velnoto is available. Do you want to update now?"
            };
            Controls.Add(message);

            if (forced) {
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(325, 90) };
                Controls.Add(ok);
                AcceptButton = ok;
            }
            else {
                Button yes = new Button { Text = "Update now", DialogResult = DialogResult.Yes, Location = new Point(235, 90), Width = 85 };
                Button no = new Button { Text = "Not now", DialogResult = DialogResult.No, Location = new Point(325, 90), Width = 85 };
                Controls.Add(yes);
                Controls.Add(no);
                AcceptButton = yes;
                CancelButton = no;
            }
        }
    }
}
