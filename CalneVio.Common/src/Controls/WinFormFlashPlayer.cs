using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Windows.Forms;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// Class to represent Flash player.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")] // _shockwaveFlash has its own dispose method implemented.
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    public class WinFormFlashPlayer : UserControl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// ActiveX control; the properties and methods below forward to it.
        /// </summary>
        private AxInterop.ShockwaveFlashLib.AxShockwaveFlash axShockwaveFlash;

        /// <summary>
        /// Initializes a new instance of the <see cref="WinFormFlashPlayer"/> class.
        /// </summary>
        public WinFormFlashPlayer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Width of flash player.
        /// </summary>
        public int Width
        {
            // These hide the UserControl's own Width and Height and size only the ActiveX control.
            get { return axShockwaveFlash.Width; }
            set { axShockwaveFlash.Width = value; }
        }

        /// <summary>
        /// Height of flash player.
        /// </summary>
        public int Height
        {
            get { return axShockwaveFlash.Height; }
            set { axShockwaveFlash.Height = value; }
        }

        /// <summary>
        /// Load Flash file.
        /// </summary>
        /// <param name="strPath">Flash file path</param>
        public void LoadMovie(string strPath)
        {
            // The path is passed through unchanged; FlashPlayer supplies an absolute URI string.
            axShockwaveFlash.LoadMovie(0, strPath);
        }

        /// <summary>
        /// Play flash image.
        /// </summary>
        public void Play()
        {
            axShockwaveFlash.Play();
        }

        /// <summary>
        /// Stop flash image.
        /// </summary>
        public void Stop()
        {
            axShockwaveFlash.Stop();
        }

        /// <summary>
        /// Dispose all the disposable objects created during initialization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                axShockwaveFlash.Dispose();
            }
            // Runs on every call, whatever the disposing flag.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof (WinFormFlashPlayer));
            axShockwaveFlash = new AxInterop.ShockwaveFlashLib.AxShockwaveFlash();
            ((System.ComponentModel.ISupportInitialize)(axShockwaveFlash)).BeginInit();
            SuspendLayout();
            // 
            // axShockwaveFlash
            // 
            axShockwaveFlash.Enabled = true;
            axShockwaveFlash.Location = new System.Drawing.Point(0, 0);
            axShockwaveFlash.Name = "axShockwaveFlash";
            axShockwaveFlash.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axShockwaveFlash.OcxState")));
            axShockwaveFlash.Size = new System.Drawing.Size(192, 192);
            axShockwaveFlash.TabIndex = 0;
            // 
            // WinFormFlashPlayer
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.Transparent;
            Controls.Add(axShockwaveFlash);
            ForeColor = System.Drawing.SystemColors.ControlText;
            Name = "WinFormFlashPlayer";
            ((System.ComponentModel.ISupportInitialize)(axShockwaveFlash)).EndInit();
            ResumeLayout(false);
        }
    }
}
