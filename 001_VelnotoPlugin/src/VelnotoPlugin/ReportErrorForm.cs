/*
 * Shows a multiline box prefilled with a message and, on Send, posts the text with the connection
 * details stored at construction as form fields. The dialog closes with OK only when the upload
 * returns without an exception; Cancel or Esc closes it with Cancel.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Windows.Forms;

namespace VelnotoPlugin
{
  /// <summary>
  /// Lets the user write a message about a no-connection and sends it, with the connection's ids, user, version and
  /// beams, to the Velnoto help desk: POST {velnotoUrl}VelnotoReports/ReportError.php (form fields).
  /// </summary>
  public class ReportErrorForm : Form
  {
    /// <summary>
    /// Filled once in the constructor; each Send sets or overwrites only "message", so a retry
    /// sends the same fields again.
    /// </summary>
    private readonly NameValueCollection report = new NameValueCollection();
    private readonly string velnotoUrl;
    private Label label;
    private TextBox messageTextBox;
    private Label statusLabel;
    private Button buttonSend;
    private Button buttonCancel;

    public ReportErrorForm(string message, string connId, string jobId, string sessionId, string velnotoUrl,
      string username, string velnotoVersion, string mainBeam, string secondBeam)
    {
      InitializeComponent();
      messageTextBox.Text = message;
      this.velnotoUrl = velnotoUrl;
      report["cs_id"] = connId;
      report["job_id"] = jobId;
      report["session_id"] = sessionId;
      report["velnoto_url"] = velnotoUrl;
      report["username"] = username;
      report["velnoto_version"] = velnotoVersion;
      report["main_beam"] = mainBeam;
      report["second_beam"] = secondBeam;
    }

    private void buttonSend_Click(object sender, EventArgs e)
    {
      // Whitespace-only text is refused, yet the text that is sent keeps its spacing.
      if (messageTextBox.Text.Trim().Length == 0)
      {
        statusLabel.Text = "Please describe the problem: an empty message is not sent.";
        return;
      }
      report["message"] = messageTextBox.Text;
      try
      {
        using (var client = new WebClient())
          client.UploadValues(velnotoUrl + "VelnotoReports/ReportError.php", report);
      }
      catch (Exception ex)
      {
        // The dialog stays open with the reason, so Send can be pressed again.
        statusLabel.Text = "The report could not be sent: " + ex.Message;
        return;
      }
      DialogResult = DialogResult.OK;
      Close();
    }

    private void InitializeComponent()
    {
      label = new Label();
      messageTextBox = new TextBox();
      statusLabel = new Label();
      buttonSend = new Button();
      buttonCancel = new Button();
      SuspendLayout();
      label.AutoSize = true;
      label.Location = new System.Drawing.Point(12, 9);
      label.Name = "label";
      label.Text = "Describe the problem for the Velnoto help desk (a message is required):";
      messageTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
      messageTextBox.Location = new System.Drawing.Point(12, 32);
      messageTextBox.Multiline = true;
      messageTextBox.Name = "messageTextBox";
      messageTextBox.ScrollBars = ScrollBars.Vertical;
      messageTextBox.Size = new System.Drawing.Size(476, 170);
      messageTextBox.TabIndex = 0;
      statusLabel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
      statusLabel.ForeColor = System.Drawing.Color.Firebrick;
      statusLabel.Location = new System.Drawing.Point(12, 210);
      statusLabel.Name = "statusLabel";
      statusLabel.Size = new System.Drawing.Size(476, 34);
      buttonSend.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
      buttonSend.Location = new System.Drawing.Point(332, 250);
      buttonSend.Name = "buttonSend";
      buttonSend.Size = new System.Drawing.Size(75, 26);
      buttonSend.TabIndex = 1;
      buttonSend.Text = "Send";
      buttonSend.Click += buttonSend_Click;
      buttonCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.Location = new System.Drawing.Point(413, 250);
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Size = new System.Drawing.Size(75, 26);
      buttonCancel.TabIndex = 2;
      buttonCancel.Text = "Cancel";
      CancelButton = buttonCancel;
      ClientSize = new System.Drawing.Size(500, 288);
      Controls.Add(label);
      Controls.Add(messageTextBox);
      Controls.Add(statusLabel);
      Controls.Add(buttonSend);
      Controls.Add(buttonCancel);
      Name = "ReportErrorForm";
      StartPosition = FormStartPosition.CenterParent;
      Text = "Notify help desk";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
