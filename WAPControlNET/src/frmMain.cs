/*
 * Hosts the server behind a plug-in list window. The constructor loads the plug-ins, lists them
 * and, if the WMLServer starts, serves requests on a background thread. That loop parses each
 * request, sends it to the right plug-in or to the index page, turns any exception into an error
 * page, and always serves one reply. The Settings button edits the selected plug-in and saves all
 * settings, and closing the window stops the server and disposes the plug-ins.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Plugin;

namespace WAPControlNET
{
    public class frmMain : Form
    {
        PluginManager _pluginManager;
        WMLServer _wmlServer;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView lvPlugins;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colAuthor;
        private System.Windows.Forms.ColumnHeader colDescription;
        private System.Windows.Forms.Button cmdSettings;

        public frmMain()
        {
            InitializeComponent();

            _pluginManager = new PluginManager();
            // The folder comes from AppSettings, which tests set before they construct the window.
            _pluginManager.LoadPlugins(AppSettings.Default.PluginsFolder);
            foreach (PluginData data in _pluginManager.GetPluginList())
            {
                lvPlugins.Items.Add(new ListViewItem(new string[] {
                    data.Instance.GetPluginName(), data.Instance.GetPluginAuthor(), data.Instance.GetPluginDescription() }));
            }

            _wmlServer = new WMLServer();
            // The serving thread starts only if the server starts; otherwise the window runs
            // without answering requests.
            if (_wmlServer.StartServer())
            {
                Thread serverThread = new Thread(ServeRequests);
                // Background, so the thread does not keep the process alive after the window
                // closes.
                serverThread.IsBackground = true;
                serverThread.Start();
            }
        }

        private void ServeRequests()
        {
            RequestData request;
            // Ends only when ListenForRequest returns null.
            while ((request = _wmlServer.ListenForRequest()) != null)
            {
                PluginPage reply;
                try
                {
                    PluginPage page = _wmlServer.ProcessRequest(request.Request);
                    if (page == null)
                    {
                        reply = _pluginManager.GetPluginIndexPage();
                    }
                    else
                    {
                        reply = _pluginManager.GetPlugin(page.PluginID).Instance.HandlePostBack(page);
                        // Copies the request's plug-in ID and request string onto the plug-in's
                        // reply, so its links and Menu point back to the same plug-in.
                        reply.PluginID = page.PluginID;
                        reply.RequestString = page.RequestString;
                    }
                }
                catch (Exception e)
                {
                    reply = new PluginPage();
                    reply.AddControl(0, ControlType.TEXT, "Error: " + e.Message);
                }
                _wmlServer.ServeResponse(reply);
            }
        }

        private void cmdSettings_Click(object sender, EventArgs e)
        {
            if (lvPlugins.SelectedIndices.Count == 0)
            {
                return;
            }

            // The selected row index is used as the plug-in index, which works because the rows
            // were added in GetPluginList order.
            IPlugin plugin = _pluginManager.GetPlugin(lvPlugins.SelectedIndices[0]).Instance;
            using (frmPluginSettings dialog = new frmPluginSettings(ref plugin))
            {
                dialog.ShowDialog(this);
            }
            // Saves after the dialog closes, whichever way it was closed.
            _pluginManager.SaveSettings();
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops listening first, then disposes each plug-in that implements IDisposable.
            _wmlServer.StopServer();

            foreach (PluginData data in _pluginManager.GetPluginList())
            {
                IDisposable disposable = data.Instance as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lvPlugins = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colAuthor = new System.Windows.Forms.ColumnHeader();
            this.colDescription = new System.Windows.Forms.ColumnHeader();
            this.cmdSettings = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvPlugins
            // 
            this.lvPlugins.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lvPlugins.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colAuthor,
            this.colDescription});
            this.lvPlugins.FullRowSelect = true;
            this.lvPlugins.HideSelection = false;
            this.lvPlugins.Location = new System.Drawing.Point(12, 12);
            this.lvPlugins.MultiSelect = false;
            this.lvPlugins.Name = "lvPlugins";
            this.lvPlugins.Size = new System.Drawing.Size(560, 213);
            this.lvPlugins.TabIndex = 0;
            this.lvPlugins.View = System.Windows.Forms.View.Details;
            // 
            // colName
            // 
            this.colName.Text = "Plugin";
            this.colName.Width = 120;
            // 
            // colAuthor
            // 
            this.colAuthor.Text = "Author";
            this.colAuthor.Width = 100;
            // 
            // colDescription
            // 
            this.colDescription.Text = "Description";
            this.colDescription.Width = 330;
            // 
            // cmdSettings
            // 
            this.cmdSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSettings.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdSettings.Location = new System.Drawing.Point(482, 231);
            this.cmdSettings.Name = "cmdSettings";
            this.cmdSettings.Size = new System.Drawing.Size(90, 23);
            this.cmdSettings.TabIndex = 1;
            this.cmdSettings.Text = "Settings...";
            this.cmdSettings.UseVisualStyleBackColor = true;
            this.cmdSettings.Click += new System.EventHandler(this.cmdSettings_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 266);
            this.Controls.Add(this.lvPlugins);
            this.Controls.Add(this.cmdSettings);
            this.Name = "frmMain";
            this.Text = "WAPControl Server";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
