/*
 * Shows camera motion events as a browsable history on a tab page. Each event raised by the event
 * manager is wrapped in a MotionInfo, stored in an ordered list and two lookup tables, and made
 * the selection. Changing the selection releases the previous image through NotificationForm,
 * locks the new one in Populate, updates the navigation buttons and may start a glow animation
 * drawn around the motion area. Email responses from the connection manager are matched to their
 * MotionInfo by event ID, and the view is refreshed only if that event is the one shown.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Images;
using Selrefen.Notifications;
using Selrefen.Sounds;

#endregion

namespace Garrilin.Remote
{
    [CreationDate("1/15/2005")]
    [Author( Authors.Tep )]
    public class NotificationPage : GelTab
    {
        /// <summary>
        /// Shared placeholder picture, shown whenever there is no selection.
        /// </summary>
        public static Bitmap NoEvents = ImageCache.MessageImage( "No events received.", Brushes.CornflowerBlue );


        private FastPanel fastPanel1;
        private FastPanel fastPanel3;
        private FastPanel fastPanel4;
        private FastPanel client;
        private FastLabel motionText;
        private FastPanel motionNotification;
        private FastPanel userNotification;
        private PictureBox userImage;
        private FastLabel userText;
        private FastPanel systemNotification;
        private PictureBox systemImage;
        private FastLabel systemText;
        private FastLabel action;
        private FastLabel actionFeedback;

        /// <summary>
        /// Events in arrival order; navigation and button states use positions in this list.
        /// </summary>
        private System.Collections.ArrayList _Events = new System.Collections.ArrayList();
        /// <summary>
        /// Lookup by message object, used by SelectedMessage; a repeated key replaces the earlier
        /// entry.
        /// </summary>
        private System.Collections.Hashtable _ByMessage = new System.Collections.Hashtable();
        /// <summary>
        /// Lookup by event ID, used to route email responses back to their event.
        /// </summary>
        private System.Collections.Hashtable _ByID = new System.Collections.Hashtable();
        private MotionInfo _Selected;
        private GelButton back;
        private FastLabel connection;
        private FastLabel timestamp;
        private PictureBox motionImage;
        private GelButton next;
        private Timer glowTimer;
        private GelButton first;
        private GelButton last;
        private HelpManager help;
        private IContainer components;

        public NotificationPage()
        {

            // This call is required by the Windows Form Designer.
            InitializeComponent();

            // The user and system panels are never shown by this class; only the motion panel is
            // brought to the front.
            systemNotification.Visible = false;
            userNotification.Visible = false;

            // Clears the sample texts set in InitializeComponent so an empty page shows nothing.
            motionText.Text = "";
            connection.Text = "";
            timestamp.Text = "";
            action.Text = "";
            actionFeedback.Text = "";

            Image = ImageManager.LoadImage("GarrilinRemote");

            motionImage.Image = NoEvents;

            // In the designer, the Startup managers are not touched, so the page stays
            // unsubscribed.
            if (DesignMode)
                return;

            Startup.StartupMain.EventManager.CameraEventReceived += new CameraEventEventHandler(EventManager_CameraEventReceived);
            Startup.StartupMain.ConnectionManager.CameraEventResponse += new CameraEventResponseHandler(ConnectionManager_CameraEventResponse);
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // Removing a new delegate instance works because delegates compare equal by target
                // and method; without this, the managers would keep calling into a disposed page.
                Startup.StartupMain.EventManager.CameraEventReceived -= new CameraEventEventHandler(EventManager_CameraEventReceived);
                Startup.StartupMain.ConnectionManager.CameraEventResponse -= new CameraEventResponseHandler(ConnectionManager_CameraEventResponse);

                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }



        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.connection = new FastLabel();
			this.action = new FastLabel();
			this.actionFeedback = new FastLabel();
			this.back = new GelButton();
			this.next = new GelButton();
			this.fastPanel1 = new FastPanel();
			this.timestamp = new FastLabel();
			this.motionText = new FastLabel();
			this.fastPanel3 = new FastPanel();
			this.last = new GelButton();
			this.first = new GelButton();
			this.fastPanel4 = new FastPanel();
			this.client = new FastPanel();
			this.motionNotification = new FastPanel();
			this.motionImage = new PictureBox();
			this.userNotification = new FastPanel();
			this.userText = new FastLabel();
			this.userImage = new PictureBox();
			this.systemNotification = new FastPanel();
			this.systemText = new FastLabel();
			this.systemImage = new PictureBox();
			this.glowTimer = new System.Windows.Forms.Timer(this.components);
			this.help = new HelpManager(this.components);
			this.fastPanel1.SuspendLayout();
			this.fastPanel3.SuspendLayout();
			this.fastPanel4.SuspendLayout();
			this.client.SuspendLayout();
			this.motionNotification.SuspendLayout();
			this.userNotification.SuspendLayout();
			this.systemNotification.SuspendLayout();
			this.SuspendLayout();
			// 
			// connection
			// 
			this.connection.Dock = System.Windows.Forms.DockStyle.Fill;
			this.connection.Location = new System.Drawing.Point(0, 0);
			this.connection.Name = "connection";
			this.connection.Size = new System.Drawing.Size(237, 23);
			this.connection.TabIndex = 0;
			this.connection.Text = "camhost";
			// 
			// action
			// 
			this.action.AutoSize = true;
			this.action.Cursor = System.Windows.Forms.Cursors.Hand;
			this.action.Dock = System.Windows.Forms.DockStyle.Top;
			this.action.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline);
			this.action.ForeColor = System.Drawing.Color.Blue;
			this.help.SetHelpUrl(this.action, "#emaillink");
			this.action.Location = new System.Drawing.Point(0, 0);
			this.action.Name = "action";
			this.action.Size = new System.Drawing.Size(188, 16);
			this.action.TabIndex = 0;
			this.action.Text = "Email me the video";
			this.action.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.action.Click += new System.EventHandler(this.action_Click);
			// 
			// actionFeedback
			// 
			this.actionFeedback.Dock = System.Windows.Forms.DockStyle.Fill;
			this.actionFeedback.Location = new System.Drawing.Point(0, 17);
			this.actionFeedback.Name = "actionFeedback";
			this.actionFeedback.Size = new System.Drawing.Size(188, 19);
			this.actionFeedback.TabIndex = 1;
			this.actionFeedback.Text = "Email requested at 10:46 am";
			this.actionFeedback.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// back
			// 
			this.back.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.back.Enabled = false;
			this.back.Location = new System.Drawing.Point(31, 6);
			this.back.Name = "back";
			this.back.Size = new System.Drawing.Size(51, 23);
			this.back.TabIndex = 1;
			this.back.Text = "< &Back";
			this.back.Click += new System.EventHandler(this.back_Click);
			// 
			// next
			// 
			this.next.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.next.Enabled = false;
			this.next.Location = new System.Drawing.Point(270, 6);
			this.next.Name = "next";
			this.next.Size = new System.Drawing.Size(51, 23);
			this.next.TabIndex = 3;
			this.next.Text = "&Next >";
			this.next.Click += new System.EventHandler(this.next_Click);
			// 
			// fastPanel1
			// 
			this.fastPanel1.Controls.Add(this.connection);
			this.fastPanel1.Controls.Add(this.timestamp);
			this.fastPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.fastPanel1.Location = new System.Drawing.Point(0, 0);
			this.fastPanel1.Name = "fastPanel1";
			this.fastPanel1.Size = new System.Drawing.Size(352, 23);
			this.fastPanel1.TabIndex = 0;
			// 
			// timestamp
			// 
			this.timestamp.AutoSize = true;
			this.timestamp.Dock = System.Windows.Forms.DockStyle.Right;
			this.timestamp.Location = new System.Drawing.Point(237, 0);
			this.timestamp.Name = "timestamp";
			this.timestamp.Size = new System.Drawing.Size(115, 23);
			this.timestamp.TabIndex = 1;
			this.timestamp.Text = "1/16/2005 10:45:13 AM";
			this.timestamp.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// motionText
			// 
			this.motionText.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.motionText.Location = new System.Drawing.Point(0, 288);
			this.motionText.Name = "motionText";
			this.motionText.Size = new System.Drawing.Size(352, 33);
			this.motionText.TabIndex = 1;
			this.motionText.Text = "Motion was detected at 1/16/2005 10:51:46 AM on Poopy.";
			this.motionText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// fastPanel3
			// 
			this.fastPanel3.Controls.Add(this.last);
			this.fastPanel3.Controls.Add(this.first);
			this.fastPanel3.Controls.Add(this.fastPanel4);
			this.fastPanel3.Controls.Add(this.back);
			this.fastPanel3.Controls.Add(this.next);
			this.fastPanel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.help.SetHelpUrl(this.fastPanel3, "#eventnav");
			this.fastPanel3.Location = new System.Drawing.Point(0, 344);
			this.fastPanel3.Name = "fastPanel3";
			this.fastPanel3.Size = new System.Drawing.Size(352, 36);
			this.fastPanel3.TabIndex = 2;
			// 
			// last
			// 
			this.last.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.last.Enabled = false;
			this.last.Location = new System.Drawing.Point(324, 6);
			this.last.Name = "last";
			this.last.Size = new System.Drawing.Size(28, 23);
			this.last.TabIndex = 4;
			this.last.Text = ">>";
			this.last.Click += new System.EventHandler(this.last_Click);
			// 
			// first
			// 
			this.first.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.first.Enabled = false;
			this.first.Location = new System.Drawing.Point(0, 6);
			this.first.Name = "first";
			this.first.Size = new System.Drawing.Size(28, 23);
			this.first.TabIndex = 0;
			this.first.Text = "<<";
			this.first.Click += new System.EventHandler(this.first_Click);
			// 
			// fastPanel4
			// 
			this.fastPanel4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.fastPanel4.Controls.Add(this.actionFeedback);
			this.fastPanel4.Controls.Add(this.action);
			this.fastPanel4.Location = new System.Drawing.Point(82, 0);
			this.fastPanel4.Name = "fastPanel4";
			this.fastPanel4.Size = new System.Drawing.Size(188, 36);
			this.fastPanel4.TabIndex = 2;
			// 
			// client
			// 
			this.client.Controls.Add(this.motionNotification);
			this.client.Controls.Add(this.userNotification);
			this.client.Controls.Add(this.systemNotification);
			this.client.Dock = System.Windows.Forms.DockStyle.Fill;
			this.help.SetHelpUrl(this.client, "#notifyinfo");
			this.client.Location = new System.Drawing.Point(0, 23);
			this.client.Name = "client";
			this.client.Size = new System.Drawing.Size(352, 321);
			this.client.TabIndex = 1;
			// 
			// motionNotification
			// 
			this.motionNotification.Controls.Add(this.motionImage);
			this.motionNotification.Controls.Add(this.motionText);
			this.motionNotification.Dock = System.Windows.Forms.DockStyle.Fill;
			this.motionNotification.Location = new System.Drawing.Point(0, 0);
			this.motionNotification.Name = "motionNotification";
			this.motionNotification.Size = new System.Drawing.Size(352, 321);
			this.motionNotification.TabIndex = 0;
			// 
			// motionImage
			// 
			this.motionImage.BackColor = System.Drawing.Color.Transparent;
			this.motionImage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.motionImage.Location = new System.Drawing.Point(0, 0);
			this.motionImage.Name = "motionImage";
			this.motionImage.Size = new System.Drawing.Size(352, 288);
			this.motionImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.motionImage.TabIndex = 8;
			this.motionImage.TabStop = false;
			this.motionImage.Paint += new System.Windows.Forms.PaintEventHandler(this.motionImage_Paint);
			// 
			// userNotification
			// 
			this.userNotification.Controls.Add(this.userText);
			this.userNotification.Controls.Add(this.userImage);
			this.userNotification.Dock = System.Windows.Forms.DockStyle.Fill;
			this.userNotification.Location = new System.Drawing.Point(0, 0);
			this.userNotification.Name = "userNotification";
			this.userNotification.Size = new System.Drawing.Size(352, 321);
			this.userNotification.TabIndex = 2;
			// 
			// userText
			// 
			this.userText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.userText.Location = new System.Drawing.Point(112, 8);
			this.userText.Name = "userText";
			this.userText.Size = new System.Drawing.Size(232, 96);
			this.userText.TabIndex = 1;
			this.userText.Text = "Your friend Sam connected from host32.provider.example";
			this.userText.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// userImage
			// 
			this.userImage.Location = new System.Drawing.Point(8, 8);
			this.userImage.Name = "userImage";
			this.userImage.Size = new System.Drawing.Size(96, 96);
			this.userImage.TabIndex = 0;
			this.userImage.TabStop = false;
			// 
			// systemNotification
			// 
			this.systemNotification.Controls.Add(this.systemText);
			this.systemNotification.Controls.Add(this.systemImage);
			this.systemNotification.Dock = System.Windows.Forms.DockStyle.Fill;
			this.systemNotification.Location = new System.Drawing.Point(0, 0);
			this.systemNotification.Name = "systemNotification";
			this.systemNotification.Size = new System.Drawing.Size(352, 321);
			this.systemNotification.TabIndex = 3;
			// 
			// systemText
			// 
			this.systemText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.systemText.Location = new System.Drawing.Point(56, 0);
			this.systemText.Name = "systemText";
			this.systemText.Size = new System.Drawing.Size(296, 321);
			this.systemText.TabIndex = 1;
			this.systemText.Text = "The email request failed.";
			// 
			// systemImage
			// 
			this.systemImage.BackColor = System.Drawing.Color.Transparent;
			this.systemImage.Dock = System.Windows.Forms.DockStyle.Left;
			this.systemImage.Location = new System.Drawing.Point(0, 0);
			this.systemImage.Name = "systemImage";
			this.systemImage.Size = new System.Drawing.Size(56, 321);
			this.systemImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.systemImage.TabIndex = 0;
			this.systemImage.TabStop = false;
			// 
			// glowTimer
			// 
			this.glowTimer.Interval = 40;
			this.glowTimer.Tick += new System.EventHandler(this.glowTimer_Tick);
			// 
			// NotificationPage
			// 
			this.Controls.Add(this.client);
			this.Controls.Add(this.fastPanel3);
			this.Controls.Add(this.fastPanel1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.help.SetHelpUrl(this, "remotenotifyoverview.html");
			this.Name = "NotificationPage";
			this.Size = new System.Drawing.Size(352, 380);
			this.Text = "Notify";
			this.fastPanel1.ResumeLayout(false);
			this.fastPanel3.ResumeLayout(false);
			this.fastPanel4.ResumeLayout(false);
			this.client.ResumeLayout(false);
			this.motionNotification.ResumeLayout(false);
			this.userNotification.ResumeLayout(false);
			this.systemNotification.ResumeLayout(false);
			this.ResumeLayout(false);

		}
        #endregion

        #region  Event/Prop - CameraEventReceived/CameraEventResponse

        private void EventManager_CameraEventReceived(object sender, CameraEventEventArgs e)
        {
            // The same MotionInfo goes into all three collections, so updates made through any
            // lookup are visible in the list.
            MotionInfo mi = new MotionInfo(e);
            _Events.Add(mi);
            _ByMessage[e.CameraEvent] = mi;
            _ByID[e.CameraEvent.EventID] = mi;

            // Cached before selection, because setting Selected goes on to lock this event's image
            // through Populate.
            NotificationForm.CacheImage(e.CameraEvent);

            // Each new event becomes the selection, jumping the view to the latest arrival.
            Selected = mi;
        }


        private void ConnectionManager_CameraEventResponse(object sender, CameraEventResponseArgs e)
        {
            // A failure is reported even when the event ID is unknown here.
            if (!e.Message.Success)
            {
                NotificationForm.ShowNotification(new NotificationMessage("Email request failed:\r\n" + e.Message.Message, MessageBoxIcon.Error));
            }

            MotionInfo mi = (MotionInfo)_ByID[e.Message.EventID];
            if (mi == null)
                return;

            mi.ResponseReceived = true;
            mi.RequestSuccessful = e.Message.Success;
            mi.RequestResponse = e.Message.Message;
            mi.EmailTime = e.Message.LocalTime;

            // Other events only store the result; it shows when they are next populated.
            if (mi == _Selected)
                Populate(mi);
        }
        #endregion

        #region Motion Glow

        void StartGlow()
        {
            // Resets the animation to step 0, rising, with no completed cycles; glowTimer_Tick
            // drives it from here.
            _GlowRepeats = 0;
            _GlowStep = 0;
            _IncGlow = true;
            glowTimer.Enabled = true;

            motionImage.Invalidate();
        }

        #endregion

        protected override void Showing()
        {
            // Re-locks the current image, balancing the unlock done in Hiding.
            Populate(_Selected);

            base.Showing();
        }

        protected override void Hiding()
        {
            // Releases the displayed image while the page is hidden.
            if (_Selected != null)
                NotificationForm.UnlockImage(_Selected.Event.CameraEvent);

            base.Hiding();
        }

        private void Populate( MotionInfo info)
        {
            // Tests the field rather than the argument; every caller passes the current selection.
            if (_Selected == null)
            {
                motionImage.Image = NoEvents;
                connection.Text = "";
                timestamp.Text = "";
                action.Text = "";
                actionFeedback.Text = "";
                return;
            }
            
            motionNotification.BringToFront();

            motionImage.Image = NotificationForm.LockImage(info.Event.CameraEvent);
            motionNotification.Visible = true;

            connection.Text = info.Event.Connection.Host;
            timestamp.Text = info.Event.CameraEvent.Time.ToString();
            motionText.Text = info.Event.ToString();
            
            action.Text = "Email me the video";
            // The email link only works while the event's connection is still up.
            action.Enabled = info.Event.Connection.IsConnected;

            // A received response takes priority. Otherwise it shows the time of a request still
            // waiting, or nothing if none was made.
            if (info.ResponseReceived)
            {
                actionFeedback.Text = info.RequestSuccessful ? string.Format("Email sent at {0}", info.EmailTime.ToLongTimeString()) : info.RequestResponse;
            }
            else
            {
                actionFeedback.Text = info.WasEmailRequested ? string.Format("Email requested at {0}", info.LastEmailRequest.ToLongTimeString()) : "";
            }
        }


        // navigation
        private void back_Click(object sender, EventArgs e)
        {
            // The navigation handlers rely on the button states set in Selected to keep the index
            // in range.
            Selected = (MotionInfo)_Events[SelectedIndex - 1];
        }

        private void next_Click(object sender, EventArgs e)
        {
            Selected = (MotionInfo)_Events[SelectedIndex + 1];
        }

        private void first_Click(object sender, EventArgs e)
        {
            Selected = (MotionInfo)_Events[0];
        }

        private void last_Click(object sender, EventArgs e)
        {
            Selected = (MotionInfo)_Events[_Events.Count - 1];
        }

        private int SelectedIndex
        {
            get
            {
                // Returns -1 when nothing is selected.
                return _Events.IndexOf(_Selected);
            }
        }
     
        
        public MotionInfo Selected
        {
            get { return _Selected; }
            set
            {
                // Reselecting the same object does nothing, so the image is not unlocked and
                // re-locked.
                if (!ReferenceEquals(value, _Selected))
                {
                    if (_Selected != null)
                        NotificationForm.UnlockImage(_Selected.Event.CameraEvent);

                    _Selected = value;
                    
                    // Example: 3 events with the middle one selected gives index 1, so all four
                    // buttons are enabled. With no selection the index is -1, so Next and Last are
                    // enabled once any event exists, and Next selects the first one.
                    int index = _Events.IndexOf(_Selected);
                    
                    first.Enabled = back.Enabled = index > 0;
                    last.Enabled = next.Enabled = index < _Events.Count - 1;

 
                    Populate(_Selected);
                    // ShowGlow is cleared so each event glows only the first time it is selected.
                    if (_Selected != null && _Selected.ShowGlow)
                    {
                        _Selected.ShowGlow = false;
                        StartGlow();
                    }
                }
            }
        }

        public CameraEventMessage SelectedMessage
        {
            get
            {
                if (_Selected == null)
                    return null;

                return _Selected.Event.CameraEvent;
            }
            set
            {
                if (value == null)
                    return;

                // Messages that did not come through CameraEventReceived are ignored.
                MotionInfo mi = (MotionInfo)_ByMessage[value];
                if (mi == null)
                    return;

                Selected = mi;                
            }
        }
        

        #region action
        private void action_Click(object sender, EventArgs e)
        {
            MotionInfo mi = _Selected;
            if (mi == null)
                return;

            // Resets ResponseReceived, so Populate shows the "requested at" text until the
            // response arrives.
            mi.RequestEmail();
            Populate(mi);
        }
        #endregion


        private void motionImage_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                MotionInfo mi = _Selected;

                // Any missing link in the chain means no overlay is drawn.
                if (mi == null || mi.Event == null || mi.Event.CameraEvent == null || motionImage == null || motionImage.Image == null)
                    return;


                // The motion area is given in image pixels. Because the picture box stretches the
                // image, it is scaled to control coordinates. Example: a 320x240 image in a
                // 352x288 box gives xdiv 1.1 and ydiv 1.2, so X 100 becomes 110.
                Rectangle r = mi.Event.CameraEvent.MotionArea;

                double xdiv = (double)motionImage.Width / (double)motionImage.Image.Width;
                double ydiv = (double)motionImage.Height / (double)motionImage.Image.Height;
                r.X = ( int)Math.Round(r.X * xdiv);
                r.Width = (int)Math.Round(r.Width* xdiv);

                r.Y = ( int)Math.Round(r.Y * ydiv);
                r.Height = ( int)Math.Round(r.Height* ydiv);

                    
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

                if (glowTimer.Enabled)
                {
                    // Grows the rectangle by 6 on every side, so the ellipse surrounds the area
                    // instead of touching it.
                    r.Inflate(6, 6);

                    for (int w = 1; w < 6; w++)
                    {
                        // -cos(pi/2 + x) equals sin(x), so the width is (6-w)*3*sin(step*pi/18).
                        // At the peak step 9 it runs from 15 for w=1 down to 3 for w=5, and alpha
                        // rises from 30 to 150, giving wide faint outer rings and narrow strong
                        // inner ones. At step 0 the width is 0.
                        using (Pen p = new Pen(Color.FromArgb(w * 30, Color.LightGreen), (float)((6 - w) * 9 * (-Math.Cos(Math.PI / 2 + _GlowStep * Math.PI / 18) / 3))))
                            e.Graphics.DrawEllipse(p, r);
                    }
                }
                else
                {
                    r.Inflate(6, 6);
                    using (Pen p = new Pen(Color.LightGreen, 2f))
                        e.Graphics.DrawEllipse(p, r);
                }
            }
            catch( Exception ex)
            {
                // Logged rather than rethrown so a bad paint cannot break the message loop.
                GlobalExceptionHandler.LogException("Could not paint the motion image.", ex, false);
            }
        
        }
        

        /// <summary>
        /// Count of completed rise-and-fall cycles.
        /// </summary>
        private int _GlowRepeats;
        /// <summary>
        /// Animation step from 0 to 9, where 9 is the peak of the sine.
        /// </summary>
        private int _GlowStep;
        private bool _IncGlow = true;


        

        private void glowTimer_Tick(object sender, EventArgs e)
        {
            if (_IncGlow)
                _GlowStep++;
            else
                _GlowStep--;
            
            // The direction flips at both ends. A cycle ends only on returning to 0, so the timer
            // stops after the 6th cycle: 6 × 18 ticks × 40 ms ≈ 4.3 s.
            if (_GlowStep == 0 || _GlowStep == 9)
            {
                _IncGlow = !_IncGlow;

                if (_IncGlow)
                {
                    _GlowRepeats++;
                    if (_GlowRepeats > 5)
                        glowTimer.Enabled = false;
                }
            }
            
            // Each tick repaints so motionImage_Paint draws the next width. The last tick also
            // repaints, and with the timer now off, paint falls back to the thin static ellipse.
            motionImage.Invalidate();
        }
        #region Colors

        /// <summary>
        /// Only this page's own colors are set here; child controls are not updated in this method.
        /// </summary>
        public override void ApplyColorSettings(ColorSettings c)
        {
            ForeColor = c.NormalTextColor;
            BackColor = c.MonitoringPageColor;
        }





        #endregion
    }


    /// <summary>
    /// Per-event state: the event arguments, whether the glow is still due, and the email request
    /// and response status shown by Populate.
    /// </summary>
    public class MotionInfo
    {
        private CameraEventEventArgs _Event;
        private DateTime _LastEmailRequest;
        
        public bool ShowGlow;
        
        public bool ResponseReceived;
        public bool RequestSuccessful;
        public string RequestResponse;
        public DateTime EmailTime;
    

        public MotionInfo(CameraEventEventArgs e)
        {
            _Event = e;
            // MinValue means no email has been requested; WasEmailRequested tests against it.
            _LastEmailRequest = DateTime.MinValue;

            // New events glow the first time they are selected.
            ShowGlow = true;
            ResponseReceived = false;
        }


        public CameraEventEventArgs Event
        {
            get { return _Event; }
        }

        public DateTime LastEmailRequest
        {
            get
            {
                return _LastEmailRequest;
            }
        }

        public bool WasEmailRequested
        {
            get { return _LastEmailRequest > DateTime.MinValue; }
        }
        
        public void RequestEmail()
        {
            // Recorded before the request is sent, so the request time is kept even if sending
            // throws.
            _LastEmailRequest = DateTime.Now;
            _Event.Connection.RequestEventEmail(_Event.CameraEvent);

            ResponseReceived = false;
        }
    }
}
