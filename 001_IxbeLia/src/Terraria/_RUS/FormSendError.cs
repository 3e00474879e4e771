/*
 * A Windows Forms dialog that lets the user type a comment, optionally pick a PNG from the
 * Captures folder under Main.SavePath, and email both as a report. The constructor lists those PNG
 * names after the combo box's fixed first entry. Choosing an entry builds a shared Attachment and
 * shows a preview. Sending adds that attachment if one is set, then closes the form whether or not
 * sending worked. RussianAssets.ErrorInput follows the window's focus and is cleared on closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Windows.Forms;

namespace Terraria._RUS {
    public class FormSendError : Form {
        /// <summary>
        /// Static, so it is shared by every instance of the form. It is null when nothing is
        /// attached, replaced and disposed on each selection change, and cleared after a send.
        /// </summary>
        private static Attachment screen;
        private TextBox textBox1;
        private Button ButtonSend;
        private ComboBox ComboBoxAttach;
        private PictureBox PictureBoxAttach;
        private Label labelAttach;
        private Label label1;
        private ToolTip toolTip1;
        private Button buttonVK;
        private IContainer components = null;

        public FormSendError() {
            this.InitializeComponent();
            try {
                // Set up front. Activated and Deactivate keep the flag updated from here on.
                RussianAssets.ErrorInput = true;
                string str = Main.SavePath + Path.DirectorySeparatorChar + "Captures";
                this.toolTip1.ToolTipTitle = "Расположение файлов:";
                this.toolTip1.SetToolTip((Control) this.ComboBoxAttach, str);
                this.toolTip1.SetToolTip((Control) this.labelAttach, str);
                if (Directory.Exists(str)) {
                    // Only the bare file name is stored. The selection handler rebuilds the full
                    // path from the same folder.
                    foreach (FileInfo file in new DirectoryInfo(str).GetFiles("*.png"))
                        this.ComboBoxAttach.Items.Add((object) file.Name);
                }
                // Cleared so that an attachment left by an earlier instance of the form is never
                // sent.
                FormSendError.screen = (Attachment) null;
            }
            catch { }
        }

        private void ButtonSend_Click(object sender, EventArgs e) {
            try {
                using (SmtpClient smtpClient = new SmtpClient("smtp.yandex.ru", 25) {
                    Credentials = (ICredentialsByHost) new NetworkCredential("bugreport@mail.example", "<SMTP_PASSWORD>"),
                    EnableSsl = true
                })
                using (MailMessage msg = new MailMessage {
                    From = new MailAddress("bugreport@mail.example"),
                    To = {
                        new MailAddress("bugreport@mail.example")
                    },
                    Subject = RussianAssets.RuVer,
                    Body = DateTime.Now.ToString() + "\n" + this.textBox1.Text
                }) {
                // Null when the first entry is selected or loading the file failed before the
                // attachment was created.
                if (FormSendError.screen != null)
                    msg.Attachments.Add(FormSendError.screen);
                smtpClient.Send(msg);
                }
                FormSendError.screen = (Attachment) null;
            }
            catch (SmtpException ) {
                // Only SmtpException is reported here. The finally block closes the form after
                // this message box too.
                MessageBox.Show("Ошибка!");
            }
            finally { this.Close(); }
        }

        private void ComboBoxAttach_SelectedIndexChanged(object sender, EventArgs e) {
            // The previous attachment and preview image are disposed before being replaced, which
            // releases their hold on the files.
            if (FormSendError.screen != null)
                FormSendError.screen.Dispose();
            FormSendError.screen = (Attachment) null;
            Image oldImage = this.PictureBoxAttach.BackgroundImage;
            this.PictureBoxAttach.BackgroundImage = (Image) null;
            if (oldImage != null)
                oldImage.Dispose();
            // Index 0 is the fixed "do not attach" entry added in InitializeComponent, so it skips
            // loading.
            if (this.ComboBoxAttach.SelectedIndex != 0) {
                try {
                    string filename = Main.SavePath + Path.DirectorySeparatorChar + "Captures" + Path.DirectorySeparatorChar + (string) this.ComboBoxAttach.SelectedItem;
                    FormSendError.screen = new Attachment(filename);
                    this.PictureBoxAttach.BackgroundImage = Image.FromFile(filename);
                    return;
                }
                catch { return; }
            }
            this.PictureBoxAttach.BackgroundImage = (Image) null;
            FormSendError.screen = (Attachment) null;
        }

        private void textBox1_KeyPress(object sender, KeyPressEventArgs e) {
        }

        private void FormSendError_FormClosing(object sender, FormClosingEventArgs e) {
            try {
                RussianAssets.ErrorInput = false;
                RussianAssets.FormAlready = false;
                if (RussianAssets.IsFullScreen)
                    Main.ToggleFullScreen();
            }
            catch { }
        }

        private void FormSendError_Activated(object sender, EventArgs e) {
            // This handler and Deactivate keep ErrorInput true only while this window is the
            // active one.
            RussianAssets.ErrorInput = true;
        }

        private void FormSendError_Deactivate(object sender, EventArgs e) {
            RussianAssets.ErrorInput = false;
        }

        private void buttonVK_Click(object sender, EventArgs e) {
            System.Diagnostics.Process.Start("https://translators.example/team");
        }

        protected override void Dispose(bool disposing) {
            // The container holds the tooltip created in InitializeComponent.
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = (IContainer) new System.ComponentModel.Container();
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof (FormSendError));
            this.textBox1 = new TextBox();
            this.ButtonSend = new Button();
            this.ComboBoxAttach = new ComboBox();
            this.PictureBoxAttach = new PictureBox();
            this.labelAttach = new Label();
            this.label1 = new Label();
            this.toolTip1 = new ToolTip(this.components);
            this.buttonVK = new Button();
            ((ISupportInitialize) this.PictureBoxAttach).BeginInit();
            this.SuspendLayout();
            this.textBox1.Location = new Point(12, 41);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(375, 182);
            this.textBox1.TabIndex = 0;
            this.textBox1.Text = "Введите комментарий...";
            this.textBox1.KeyPress += new KeyPressEventHandler(this.textBox1_KeyPress);
            this.ButtonSend.Location = new Point(312, 229);
            this.ButtonSend.Name = "ButtonSend";
            this.ButtonSend.Size = new Size(75, 23);
            this.ButtonSend.TabIndex = 1;
            this.ButtonSend.Text = "Отправить";
            this.ButtonSend.UseVisualStyleBackColor = true;
            this.ButtonSend.Click += new EventHandler(this.ButtonSend_Click);
            this.ComboBoxAttach.FormattingEnabled = true;
            this.ComboBoxAttach.Items.AddRange(new object[1] { (object) "Не прикреплять" });
            this.ComboBoxAttach.Location = new Point(118, 231);
            this.ComboBoxAttach.Name = "ComboBoxAttach";
            this.ComboBoxAttach.Size = new Size(188, 21);
            this.ComboBoxAttach.TabIndex = 3;
            this.ComboBoxAttach.SelectedIndexChanged += new EventHandler(this.ComboBoxAttach_SelectedIndexChanged);
            this.PictureBoxAttach.BackColor = SystemColors.Window;
            this.PictureBoxAttach.BackgroundImageLayout = ImageLayout.Stretch;
            this.PictureBoxAttach.BorderStyle = BorderStyle.Fixed3D;
            this.PictureBoxAttach.Location = new Point(393, 12);
            this.PictureBoxAttach.Name = "PictureBoxAttach";
            this.PictureBoxAttach.Size = new Size(320, 240);
            this.PictureBoxAttach.TabIndex = 4;
            this.PictureBoxAttach.TabStop = false;
            this.labelAttach.AutoSize = true;
            this.labelAttach.Location = new Point(12, 234);
            this.labelAttach.Name = "labelAttach";
            this.labelAttach.Size = new Size(100, 13);
            this.labelAttach.TabIndex = 5;
            this.labelAttach.Text = "Прикрепить файл:";
            this.label1.AutoSize = true;
            this.label1.Location = new Point(9, 17);
            this.label1.Name = "label1";
            this.label1.Size = new Size(215, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Кооментарий и контактная информация:";
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 10;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ToolTipIcon = ToolTipIcon.Info;
            this.buttonVK.Location = new Point(292, 12);
            this.buttonVK.Name = "buttonVK";
            this.buttonVK.Size = new Size(95, 23);
            this.buttonVK.TabIndex = 7;
            this.buttonVK.Text = "Мы Вконтакте";
            this.buttonVK.UseVisualStyleBackColor = true;
            this.buttonVK.Click += new EventHandler(this.buttonVK_Click);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(725, 264);
            this.Controls.Add((Control) this.buttonVK);
            this.Controls.Add((Control) this.label1);
            this.Controls.Add((Control) this.labelAttach);
            this.Controls.Add((Control) this.PictureBoxAttach);
            this.Controls.Add((Control) this.ComboBoxAttach);
            this.Controls.Add((Control) this.ButtonSend);
            this.Controls.Add((Control) this.textBox1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon) componentResourceManager.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSendError";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Сообщить об ошибке";
            this.TopMost = true;
            this.Activated += new EventHandler(this.FormSendError_Activated);
            this.Deactivate += new EventHandler(this.FormSendError_Deactivate);
            this.FormClosing += new FormClosingEventHandler(this.FormSendError_FormClosing);
            ((ISupportInitialize) this.PictureBoxAttach).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
