/*
 * Shows the add-in version, the current web context, the log file path and the active log level in
 * a dialog. The dialog lets the user pick the web context used for lookups and change the log
 * level. A caller fills the controls with LoadData, which returns the form, and then shows it. The
 * context choice is saved only when the dialog closes with OK, through OnClosing and StoreData.
 * Log level buttons apply their level as soon as they are checked, whatever button later closes
 * the dialog.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

namespace AbstractNorlaniaAddIn
{
    ///
    /// About Info for WebContexts
    ///
	public class InfoForm : System.Windows.Forms.Form
	{
#region Form code


        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button submit;
        private System.Windows.Forms.Button cancel;
        private System.Windows.Forms.LinkLabel openLogFileButton;
        private System.Windows.Forms.Label versionLabel;
		/// <summary>
		/// versionField and urlField are protected and logPathField is internal, so derived forms
		/// or code in the assembly can reach them.
		/// </summary>
		protected System.Windows.Forms.TextBox versionField;
		protected System.Windows.Forms.TextBox urlField;
        private System.Windows.Forms.Label urlLabel;
        private System.Windows.Forms.ComboBox webContextOptions;
        private System.Windows.Forms.Label selectIdLabel;
        internal System.Windows.Forms.TextBox logPathField;
        private System.Windows.Forms.RadioButton infoLevelButton;
        private System.Windows.Forms.RadioButton traceLevelButton;
        private System.Windows.Forms.RadioButton errorLevelButton;
        private System.Windows.Forms.RadioButton warningLevelButton;
        private System.Windows.Forms.RadioButton debugLevelButton;
        private System.Windows.Forms.GroupBox logLevelGroup;
        private System.Windows.Forms.Label logPathLabel;

        /// <summary>
        /// InfoForm constructor
        /// </summary>
        public InfoForm()
		{
            // Setup runs inside SafeAction.Run, like every event handler in this form.
            SafeAction.Run(() =>
            {
                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();

                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.webContextOptions.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
                // DrawItem is hooked here rather than in InitializeComponent, so every combo entry
                // is painted by OnDrawItem.
                this.webContextOptions.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
                TextUtil.Apply(this);
                TextUtil.Apply(urlLabel);
                TextUtil.Apply(selectIdLabel);
            });
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing)
		{
			// Designer components are released only on explicit disposal; base.Dispose runs in
			// either case.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

        /// <summary>
        /// Initializes the UI
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoForm));
            this.submit = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.openLogFileButton = new System.Windows.Forms.LinkLabel();
            this.versionLabel = new System.Windows.Forms.Label();
            this.versionField = new System.Windows.Forms.TextBox();
            this.urlField = new System.Windows.Forms.TextBox();
            this.urlLabel = new System.Windows.Forms.Label();
            this.webContextOptions = new System.Windows.Forms.ComboBox();
            this.selectIdLabel = new System.Windows.Forms.Label();
            this.logPathField = new System.Windows.Forms.TextBox();
            this.traceLevelButton = new System.Windows.Forms.RadioButton();
            this.errorLevelButton = new System.Windows.Forms.RadioButton();
            this.warningLevelButton = new System.Windows.Forms.RadioButton();
            this.debugLevelButton = new System.Windows.Forms.RadioButton();
            this.infoLevelButton = new System.Windows.Forms.RadioButton();
            this.logLevelGroup = new System.Windows.Forms.GroupBox();
            this.logPathLabel = new System.Windows.Forms.Label();
            this.logLevelGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // submit
            // 
            resources.ApplyResources(this.submit, "submit");
            this.submit.Name = "submit";
            this.submit.UseVisualStyleBackColor = true;
            this.submit.Click += new System.EventHandler(this.OnSubmit);
            // 
            // cancel
            // 
            resources.ApplyResources(this.cancel, "cancel");
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Name = "cancel";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new System.EventHandler(this.OnCancel);
            // 
            // openLogFileButton
            // 
            resources.ApplyResources(this.openLogFileButton, "openLogFileButton");
            this.openLogFileButton.LinkColor = System.Drawing.Color.SteelBlue;
            this.openLogFileButton.Name = "openLogFileButton";
            this.openLogFileButton.TabStop = true;
            this.openLogFileButton.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnOpenLogFileClick);
            // 
            // versionLabel
            // 
            resources.ApplyResources(this.versionLabel, "versionLabel");
            this.versionLabel.Name = "versionLabel";
            // 
            // versionField
            // 
            resources.ApplyResources(this.versionField, "versionField");
            this.versionField.Name = "versionField";
            this.versionField.ReadOnly = true;
            // 
            // urlField
            // 
            resources.ApplyResources(this.urlField, "urlField");
            this.urlField.Name = "urlField";
            this.urlField.ReadOnly = true;
            // 
            // urlLabel
            // 
            resources.ApplyResources(this.urlLabel, "urlLabel");
            this.urlLabel.Name = "urlLabel";
            // 
            // webContextOptions
            // 
            resources.ApplyResources(this.webContextOptions, "webContextOptions");
            this.webContextOptions.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.webContextOptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.webContextOptions.FormattingEnabled = true;
            this.webContextOptions.Name = "webContextOptions";
            // 
            // selectIdLabel
            // 
            resources.ApplyResources(this.selectIdLabel, "selectIdLabel");
            this.selectIdLabel.Name = "selectIdLabel";
            // 
            // logPathField
            // 
            resources.ApplyResources(this.logPathField, "logfileName");
            this.logPathField.Name = "logfileName";
            this.logPathField.ReadOnly = true;
            // 
            // traceLevelButton
            // 
            resources.ApplyResources(this.traceLevelButton, "traceLevelButton");
            this.traceLevelButton.Name = "traceLevelButton";
            this.traceLevelButton.TabStop = true;
            this.traceLevelButton.UseVisualStyleBackColor = true;
            this.traceLevelButton.CheckedChanged += new System.EventHandler(this.OnSetLogLevelTrace);
            // 
            // errorLevelButton
            // 
            resources.ApplyResources(this.errorLevelButton, "errorLevelButton");
            this.errorLevelButton.Name = "errorLevelButton";
            this.errorLevelButton.TabStop = true;
            this.errorLevelButton.UseVisualStyleBackColor = true;
            this.errorLevelButton.CheckedChanged += new System.EventHandler(this.OnSetLogLevelError);
            // 
            // warningLevelButton
            // 
            resources.ApplyResources(this.warningLevelButton, "warningLevelButton");
            this.warningLevelButton.Name = "warningLevelButton";
            this.warningLevelButton.TabStop = true;
            this.warningLevelButton.UseVisualStyleBackColor = true;
            this.warningLevelButton.CheckedChanged += new System.EventHandler(this.OnSetLogLevelWarning);
            // 
            // debugLevelButton
            // 
            resources.ApplyResources(this.debugLevelButton, "debugLevelButton");
            this.debugLevelButton.Name = "debugLevelButton";
            this.debugLevelButton.TabStop = true;
            this.debugLevelButton.UseVisualStyleBackColor = true;
            this.debugLevelButton.CheckedChanged += new System.EventHandler(this.OnSetLogLevelDebug);
            // 
            // infoLevelButton
            // 
            resources.ApplyResources(this.infoLevelButton, "infoLevelButton");
            this.infoLevelButton.Name = "infoLevelButton";
            this.infoLevelButton.TabStop = true;
            this.infoLevelButton.UseVisualStyleBackColor = true;
            this.infoLevelButton.CheckedChanged += new System.EventHandler(this.OnSetLogLevelInfo);
            // 
            // logLevelGroup
            // 
            resources.ApplyResources(this.logLevelGroup, "logLevelGroup");
            this.logLevelGroup.Controls.Add(this.traceLevelButton);
            this.logLevelGroup.Controls.Add(this.errorLevelButton);
            this.logLevelGroup.Controls.Add(this.warningLevelButton);
            this.logLevelGroup.Controls.Add(this.debugLevelButton);
            this.logLevelGroup.Controls.Add(this.infoLevelButton);
            this.logLevelGroup.Name = "logLevelGroup";
            this.logLevelGroup.TabStop = false;
            // 
            // logPathLabel
            // 
            resources.ApplyResources(this.logPathLabel, "logPathLabel");
            this.logPathLabel.Name = "logPathLabel";
            // 
            // InfoForm
            // 
            this.AcceptButton = this.submit;
            resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.Controls.Add(this.logPathLabel);
            this.Controls.Add(this.logPathField);
            this.Controls.Add(this.logLevelGroup);
            this.Controls.Add(this.selectIdLabel);
            this.Controls.Add(this.webContextOptions);
            this.Controls.Add(this.urlField);
            this.Controls.Add(this.urlLabel);
            this.Controls.Add(this.versionField);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.openLogFileButton);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.submit);
            this.Name = "InfoForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.logLevelGroup.ResumeLayout(false);
            this.logLevelGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
#endregion

        /// <summary>
        /// Initialize the text box with web context information
        /// </summary>
        /// <param name="currentWebContext">WebContext to be shown</param>
        public virtual InfoForm LoadData(WebContext currentWebContext)
        {
            versionField.Text = AddInUtil.Version;
            if (null != currentWebContext)
            {
                // Looks the context up again by Url, so a registered entry's text and color are
                // shown when one exists; otherwise the passed object is used.
                WebContext canonicalMatch = WebContext.Find(currentWebContext.Url);
                if (canonicalMatch == null)
                {
                    canonicalMatch = currentWebContext;
                }
                urlField.Text = canonicalMatch.ToString();
                // An empty BackColor means none was set, and the field keeps its default color.
                if (!canonicalMatch.BackColor.IsEmpty)
                {
                    SafeAction.Run(() =>
                    {
                        urlField.BackColor = canonicalMatch.BackColor;
                    });
                }
            }
            else
            {
                urlField.Text = "";
            }
            
            WebContext webContext = WebContextProvider.DEFAULT.WebContext;
            WebContext selectedWebContext = null;
            webContextOptions.Items.Clear();

            foreach (WebContext context in RegistryUtil.GetAllWebContexts())
            {
                webContextOptions.Items.Add(context);
                // The provider's own context object is kept for selection, not the list entry with
                // the same Url; if no Url matches, null clears the selection.
                if ((webContext != null) && (context.Url == webContext.Url))
                {
                    selectedWebContext = webContext;
                }
            }

            webContextOptions.SelectedItem = selectedWebContext;

            logPathField.Text = Log.ActiveLogFile;
            // Levels are tested from most to least verbose, so the first true check wins; if none
            // holds, no button is checked. Checking a button here raises its CheckedChanged
            // handler, which sets Log.Level and saves the startup mode again.
            if (Log.IsTrace)
            {
                traceLevelButton.Checked = true;
            }
            else if (Log.IsDebug)
            {
                debugLevelButton.Checked = true;
            }
            else if (Log.IsInfo)
            {
                infoLevelButton.Checked = true;
            }
            else if (Log.IsWarning)
            {
                warningLevelButton.Checked = true;
            }
            else if (Log.IsError)
            {
                errorLevelButton.Checked = true;
            }
            return this;
        }

        /// <summary>
        /// Paints each entry as a black-outlined square filled with the context's color, followed
        /// by its text. Example: with bounds X 0 and Height 15, the outline is 14 by 12 at X 2, the
        /// fill is inset by one pixel to 13 by 11, and the text starts at X 21.
        /// </summary>
        private void OnDrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            SafeAction.Run(() =>
            {
                e.DrawBackground();
                // Index -1 means there is no item to draw; the background has already been cleared
                // before the return.
                if (e.Index < 0)
                {
                    return;
                }
                ComboBox senderComboBox = (ComboBox)sender;
                WebContext item = (WebContext)senderComboBox.Items[e.Index];
                if (item == null)
                {
                    return;
                }
                int x = e.Bounds.X + 2, y = e.Bounds.Top + 1;
                Rectangle rect = new Rectangle(x, y, e.Bounds.Height - 1, e.Bounds.Height - 3);
                using (Pen pen = new Pen(Color.Black))
                {
                    e.Graphics.DrawRectangle(pen, rect);
                }
                if (!item.BackColor.IsEmpty)
                {
                    rect.X += 1;
                    rect.Y += 1;
                    rect.Width -= 1;
                    rect.Height -= 1;
                    using (SolidBrush brush = new SolidBrush(item.BackColor))
                    {
                        e.Graphics.FillRectangle(brush, rect);
                    }
                    
                }
                x += e.Bounds.Height + 4;
                e.Graphics.DrawString(item.ToString(), senderComboBox.Font, SystemBrushes.FromSystemColor(e.ForeColor), x, e.Bounds.Y);
            });
        }

        /// <summary>
        /// Updates the web context for lookup
        /// </summary>
        public virtual bool StoreData()
        {
            // Store the selected web context for lookup
            WebContext webContext = (WebContext)webContextOptions.SelectedItem;
            // Static Equals treats two nulls as equal, so the provider is assigned only when the
            // selection actually differs.
            if (!Equals(webContext, WebContextProvider.DEFAULT.WebContext))
            {
                WebContextProvider.DEFAULT.WebContext = webContext;
            }

            // Always true, so OnClosing never keeps the form open on OK.
            return true;
        }

        /// <summary>
        /// Event handler for handling form submit button click event
        /// </summary>
        private void OnSubmit(object sender, System.EventArgs e)
        {
            SafeAction.Run(() =>
            {
                // OnClosing then sees OK and stores the selected context.
                this.DialogResult = DialogResult.OK;
                this.Close();
            });
        }

        /// <summary>
        /// Event handler for handling form cancel button click event
        /// </summary>
        private void OnCancel(object sender, System.EventArgs e)
        {
            SafeAction.Run(() =>
            {
                // Cancel skips StoreData, but any log level picked meanwhile has already taken
                // effect.
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            });
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            SafeAction.Run(() =>
            {
                if (DialogResult == DialogResult.OK)
                {
                    // A false result from StoreData would cancel the close and keep the dialog
                    // open.
                    e.Cancel = !StoreData();
                }
            });
        }

        private void OnOpenLogFileClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            SafeAction.Run(() =>
            {
                string logFileName = Log.ActiveLogFile;
                // A null or empty path does nothing; otherwise the shell opens the file with the
                // default program for its type.
                if ((logFileName != null) && (logFileName != ""))
                {
                    ProcessStartInfo psi = new ProcessStartInfo(logFileName);
                    psi.UseShellExecute = true;
                    Process.Start(psi);
                }
            });
        }

        private void OnSetLogLevelTrace(object sender, System.EventArgs e)
        {
            SafeAction.Run(() =>
            {
                // CheckedChanged also fires on the button that loses its check, so only the newly
                // checked button acts.
                if (traceLevelButton.Checked)
                {
                    Log.Level = LogLevel.TRACE;
                    Preferences.Instance.SetStartup(StartupMode.Trace);
                }
            });
        }


        private void OnSetLogLevelDebug(object sender, System.EventArgs e)
        {
            SafeAction.Run(() =>
            {
                if (debugLevelButton.Checked)
                {
                    Log.Level = LogLevel.DEBUG;
                    Preferences.Instance.SetStartup(StartupMode.Debug);
                }
            });
        }

        private void OnSetLogLevelInfo(object sender, System.EventArgs e)
        {
            SafeAction.Run(() =>
            {
                if (infoLevelButton.Checked)
                {
                    Log.Level = LogLevel.INFO;
                    Preferences.Instance.SetStartup(StartupMode.Info);
                }
            });
        }

        private void OnSetLogLevelWarning(object sender, System.EventArgs e)
        {
            SafeAction.Run(() =>
            {
                if (warningLevelButton.Checked)
                {
                    Log.Level = LogLevel.WARNING;
                    // Warning and error both save the Default startup mode; only trace, debug and
                    // info have modes of their own.
                    Preferences.Instance.SetStartup(StartupMode.Default);
                }
            });
        }

        private void OnSetLogLevelError(object sender, System.EventArgs e)
        {
            SafeAction.Run(() =>
            {
                if (errorLevelButton.Checked)
                {
                    Log.Level = LogLevel.ERROR;
                    Preferences.Instance.SetStartup(StartupMode.Default);
                }
            });
        }
    }
}
