using System;
using System.ComponentModel;
using System.Windows.Forms;
using Tekla.Structures.Dialog;

#if (TeklaStructures2024_SP5 || TeklaStructures2022_SP7 || TeklaStructures2021_SP8)
using Tekla.Structures.Dialog.UIControls;

#endif

public class GarleRix : PluginFormBase
{
  private IContainer components;
  private TableLayoutPanel tableLayoutPanel1;
  private Button buttonReportError;
  private WebBrowser webBrowser;
  private TextBox VelnotoUrlTextBox;
  private TextBox jobIdTextBox;
  private TextBox connIdTextBox;
  private TextBox sessionIdTextBox;
  private TextBox velnotoVersionTextBox;
  private TextBox mainBeamTextBox;
  private TextBox secondBeamTextBox;
  private TextBox usernameTextBox;

  public GarleRix()
  {
    InitializeComponent();
    tableLayoutPanel1.PerformLayout();
    PerformLayout();
    AttributesLoadedFromModel += AttributesLoaded;
    DisplayHtml("<html><body>Retrieving Data...</body></html>");
  }

  private void DisplayHtml(string html)
  {
    webBrowser.Navigate("about:blank");
    webBrowser.DocumentText = html;
  }

  private string GetLink(string cs_id)
  {
    return string.Format(
      System.Globalization.CultureInfo.InvariantCulture,
      @"{0}VelnotoReports/ReportSummaries/NoConnections.php?cs_id={1}",
      VelnotoUrlTextBox.Text,
      cs_id);
  }
  
  private void AttributesLoaded(object sender, EventArgs e)
  {
    ShowData();
  }

  private void ShowData()
  {
    Uri url;
    if (!Uri.TryCreate(GetLink(connIdTextBox.Text), UriKind.Absolute, out url)) return;
    webBrowser.Navigate(url, false);
  }

  private void buttonReportError_Click(object sender, EventArgs e)
  {
    var mainBeam = GetAttributeValue<string>("MainBeam");
    var secondBeam = GetAttributeValue<string>("SecondBeam");
    var velnotoVersion = GetAttributeValue<string>("VelnotoVersion");
    var form = new VelnotoPlugin.ReportErrorForm(
      string.Empty,
      connIdTextBox.Text,
      jobIdTextBox.Text,
      sessionIdTextBox.Text,
      VelnotoUrlTextBox.Text,
      usernameTextBox.Text,
      velnotoVersion,
      mainBeam,
      secondBeam);
    form.ShowDialog();
  }

  private void GarleRix_Shown(object sender, EventArgs e)
  {
    ResumeLayout();
    PerformLayout();
    tableLayoutPanel1.Dock = DockStyle.Fill;
  }
  
  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null) components.Dispose();
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    tableLayoutPanel1 = new TableLayoutPanel();
    buttonReportError = new Button();
    webBrowser = new WebBrowser();
    connIdTextBox = new TextBox();
    jobIdTextBox = new TextBox();
    VelnotoUrlTextBox = new TextBox();
    sessionIdTextBox = new TextBox();
    usernameTextBox = new TextBox();
    velnotoVersionTextBox = new TextBox();
    mainBeamTextBox = new TextBox();
    secondBeamTextBox = new TextBox();
    tableLayoutPanel1.SuspendLayout();
    SuspendLayout();
    tableLayoutPanel1.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
    structuresExtender.SetAttributeName(tableLayoutPanel1, null);
    structuresExtender.SetAttributeTypeName(tableLayoutPanel1, null);
    tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    structuresExtender.SetBindPropertyName(tableLayoutPanel1, null);
    tableLayoutPanel1.ColumnCount = 1;
    tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
    tableLayoutPanel1.Controls.Add(buttonReportError, 0, 0);
    tableLayoutPanel1.Controls.Add(webBrowser, 0, 1);
    tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
    tableLayoutPanel1.Name = "tableLayoutPanel1";
    tableLayoutPanel1.RowCount = 2;
    tableLayoutPanel1.RowStyles.Add(new RowStyle());
    tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
    tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
    tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
    tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
    tableLayoutPanel1.Size = new System.Drawing.Size(722, 383);
    tableLayoutPanel1.TabIndex = 0;
    buttonReportError.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
    structuresExtender.SetAttributeName(buttonReportError, null);
    structuresExtender.SetAttributeTypeName(buttonReportError, null);
    buttonReportError.AutoSize = true;
    structuresExtender.SetBindPropertyName(buttonReportError, null);
    buttonReportError.Location = new System.Drawing.Point(602, 3);
    buttonReportError.Name = "buttonReportError";
    buttonReportError.Size = new System.Drawing.Size(117, 26);
    buttonReportError.TabIndex = 0;
    buttonReportError.Text = "Notify help desk.";
    buttonReportError.UseVisualStyleBackColor = true;
    buttonReportError.Click += buttonReportError_Click;
    webBrowser.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
    structuresExtender.SetAttributeName(webBrowser, null);
    structuresExtender.SetAttributeTypeName(webBrowser, null);
    structuresExtender.SetBindPropertyName(webBrowser, null);
    webBrowser.Location = new System.Drawing.Point(3, 35);
    webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
    webBrowser.Name = "webBrowser";
    webBrowser.Size = new System.Drawing.Size(716, 345);
    webBrowser.TabIndex = 1;
    structuresExtender.SetAttributeName(connIdTextBox, "ConnId");
    structuresExtender.SetAttributeTypeName(connIdTextBox, "String");
    structuresExtender.SetBindPropertyName(connIdTextBox, null);
    connIdTextBox.Enabled = false;
    connIdTextBox.Location = new System.Drawing.Point(350, 120);
    connIdTextBox.Margin = new Padding(2);
    connIdTextBox.Name = "connIdTextBox";
    connIdTextBox.Size = new System.Drawing.Size(27, 22);
    connIdTextBox.TabIndex = 3;
    connIdTextBox.TabStop = false;
    connIdTextBox.WordWrap = false;
    structuresExtender.SetAttributeName(jobIdTextBox, "JobId");
    structuresExtender.SetAttributeTypeName(jobIdTextBox, "Integer");
    structuresExtender.SetBindPropertyName(jobIdTextBox, null);
    jobIdTextBox.Enabled = false;
    jobIdTextBox.Location = new System.Drawing.Point(420, 70);
    jobIdTextBox.Margin = new Padding(2);
    jobIdTextBox.Name = "jobIdTextBox";
    jobIdTextBox.Size = new System.Drawing.Size(27, 22);
    jobIdTextBox.TabIndex = 4;
    jobIdTextBox.TabStop = false;
    jobIdTextBox.WordWrap = false;
    structuresExtender.SetAttributeName(VelnotoUrlTextBox, "VelnotoUrl");
    structuresExtender.SetAttributeTypeName(VelnotoUrlTextBox, "String");
    structuresExtender.SetBindPropertyName(VelnotoUrlTextBox, null);
    VelnotoUrlTextBox.Enabled = false;
    VelnotoUrlTextBox.Location = new System.Drawing.Point(455, 92);
    VelnotoUrlTextBox.Margin = new Padding(2);
    VelnotoUrlTextBox.Name = "VelnotoUrlTextBox";
    VelnotoUrlTextBox.Size = new System.Drawing.Size(27, 22);
    VelnotoUrlTextBox.TabIndex = 5;
    VelnotoUrlTextBox.TabStop = false;
    VelnotoUrlTextBox.WordWrap = false;
    structuresExtender.SetAttributeName(sessionIdTextBox, "SessionId");
    structuresExtender.SetAttributeTypeName(sessionIdTextBox, "Integer");
    structuresExtender.SetBindPropertyName(sessionIdTextBox, null);
    sessionIdTextBox.BorderStyle = BorderStyle.None;
    sessionIdTextBox.Enabled = false;
    sessionIdTextBox.Location = new System.Drawing.Point(278, 88);
    sessionIdTextBox.Margin = new Padding(0);
    sessionIdTextBox.Name = "sessionIdTextBox";
    sessionIdTextBox.Size = new System.Drawing.Size(0, 15);
    sessionIdTextBox.TabIndex = 43;
    sessionIdTextBox.TabStop = false;
    structuresExtender.SetAttributeName(usernameTextBox, "Username");
    structuresExtender.SetAttributeTypeName(usernameTextBox, "String");
    structuresExtender.SetBindPropertyName(usernameTextBox, null);
    usernameTextBox.BorderStyle = BorderStyle.None;
    usernameTextBox.Enabled = false;
    usernameTextBox.Location = new System.Drawing.Point(281, 91);
    usernameTextBox.Margin = new Padding(0);
    usernameTextBox.Name = "usernameTextBox";
    usernameTextBox.Size = new System.Drawing.Size(0, 15);
    usernameTextBox.TabIndex = 45;
    usernameTextBox.TabStop = false;
    structuresExtender.SetAttributeName(velnotoVersionTextBox, "VelnotoVersion");
    structuresExtender.SetAttributeTypeName(velnotoVersionTextBox, "String");
    structuresExtender.SetBindPropertyName(velnotoVersionTextBox, null);
    velnotoVersionTextBox.BorderStyle = BorderStyle.None;
    velnotoVersionTextBox.Enabled = false;
    velnotoVersionTextBox.Location = new System.Drawing.Point(283, 93);
    velnotoVersionTextBox.Margin = new Padding(0);
    velnotoVersionTextBox.Name = "velnotoVersionTextBox";
    velnotoVersionTextBox.Size = new System.Drawing.Size(0, 15);
    velnotoVersionTextBox.TabIndex = 46;
    velnotoVersionTextBox.TabStop = false;
    velnotoVersionTextBox.Visible = false;
    structuresExtender.SetAttributeName(mainBeamTextBox, "MainBeam");
    structuresExtender.SetAttributeTypeName(mainBeamTextBox, "String");
    structuresExtender.SetBindPropertyName(mainBeamTextBox, null);
    mainBeamTextBox.BorderStyle = BorderStyle.None;
    mainBeamTextBox.Enabled = false;
    mainBeamTextBox.Location = new System.Drawing.Point(283, 93);
    mainBeamTextBox.Margin = new Padding(0);
    mainBeamTextBox.Name = "mainBeamTextBox";
    mainBeamTextBox.Size = new System.Drawing.Size(0, 15);
    mainBeamTextBox.TabIndex = 46;
    mainBeamTextBox.TabStop = false;
    mainBeamTextBox.Visible = false;
    structuresExtender.SetAttributeName(secondBeamTextBox, "SecondBeam");
    structuresExtender.SetAttributeTypeName(secondBeamTextBox, "String");
    structuresExtender.SetBindPropertyName(secondBeamTextBox, null);
    secondBeamTextBox.BorderStyle = BorderStyle.None;
    secondBeamTextBox.Enabled = false;
    secondBeamTextBox.Location = new System.Drawing.Point(283, 93);
    secondBeamTextBox.Margin = new Padding(0);
    secondBeamTextBox.Name = "secondBeamTextBox";
    secondBeamTextBox.Size = new System.Drawing.Size(0, 15);
    secondBeamTextBox.TabIndex = 46;
    secondBeamTextBox.TabStop = false;
    secondBeamTextBox.Visible = false;
    structuresExtender.SetAttributeName(this, null);
    structuresExtender.SetAttributeTypeName(this, null);
    AutoScaleDimensions = new System.Drawing.SizeF(8f, 16f);
    AutoScaleMode = AutoScaleMode.Font;
    structuresExtender.SetBindPropertyName(this, null);
    ClientSize = new System.Drawing.Size(720, 379);
    Controls.Add(tableLayoutPanel1);
    Controls.Add(VelnotoUrlTextBox);
    Controls.Add(jobIdTextBox);
    Controls.Add(connIdTextBox);
    Controls.Add(sessionIdTextBox);
    Controls.Add(velnotoVersionTextBox);
    Controls.Add(mainBeamTextBox);
    Controls.Add(secondBeamTextBox);
    Controls.Add(usernameTextBox);
    Name = "GarleRix";
    Text = "GarleRix";
    Shown += GarleRix_Shown;
    tableLayoutPanel1.ResumeLayout(false);
    tableLayoutPanel1.PerformLayout();
    ResumeLayout(false);
    PerformLayout();
  }
}
