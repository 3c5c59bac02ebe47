/*
 * Holds one colour palette for the UI in one of two modes: a multi-colour mode with separate page,
 * button and highlight colours, or a two-colour mode where most getters derive their result from a
 * primary and an accent colour. The constructor starts in multi-colour mode. Every setter and
 * scheme switch raises ColorsChanged, so listeners can re-run Apply. Apply walks a control tree
 * depth-first: each control styles itself through IApplyColorSettings or gets the normal text
 * colour, then its children are styled, and only after them does the control's
 * IAfterApplyColorSettings hook run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Common;

namespace Selrefen.Controls
{
    [Author(Authors.LorraRel), CreationDate("3/1/2006")]
	public class ColorSettings
	{
        /// <summary>
        /// These statics are mutable and shared by all instances; a scheme method copies their
        /// current value into instance fields, so later changes here do not reach an instance until
        /// a scheme method runs again.
        /// </summary>
        public static Color GreyColor1 = Color.FromArgb(224,224,233);
        public static Color GreyColor2 = Color.FromArgb(220,222,224);
        public static Color DarkGreyColor = Color.FromArgb(90,90,92);

        /// <summary>
        /// The mode flag decides, inside each getter, whether the per-role field or a derived
        /// primary, back or accent colour is returned.
        /// </summary>
        bool _TwoColorScheme;
        Color _MonitoringPageColor;
        Color _ConfigurationPageColor;
        Color _ArchivePageColor;
        Color _NotifyPageColor;
        Color _NormalTextColor;
        Color _NormalButtonColor;
        Color _DisabledColor;
        Color _PrimaryColor, _PrimaryBackColor;
        Color _AccentColor, _AccentTextColor;
        Color _PushedButtonColor;
        Color _ActionButtonColor;
        Color _SliderBaseColor;
        Color _SelectionColor;
        Color _HighlightColor;

        public ColorSettings()
        {
            // No handler can be attached yet, so the ColorsChanged raised here reaches no one.
            MultiColorScheme();
        }

        public void MultiColorScheme()
        {
            _TwoColorScheme = false;

            _MonitoringPageColor = ControlUtils.Lighten(Color.LightGreen, 0.95);
            _ConfigurationPageColor = ControlUtils.Lighten(Color.Khaki, 0.95);
            _ArchivePageColor = ControlUtils.Lighten(Color.Plum, 0.95);
            _NotifyPageColor = ControlUtils.Lighten(Color.CornflowerBlue, 0.95);

            _NormalButtonColor = Color.Beige;
            _DisabledColor = DarkGreyColor;

            _PushedButtonColor = Color.CornflowerBlue;
            _ActionButtonColor = Color.LightGreen;

            // Color is a struct, so this copies the current button colour; later setting
            // NormalButtonColor does not move the slider base colour.
            _SliderBaseColor = _NormalButtonColor;
            _HighlightColor = Color.Orange;
            _SelectionColor = ControlUtils.Lighten(Color.CornflowerBlue, 0.8);

            _NormalTextColor = Color.Black;

            _AccentTextColor = Color.White;
            // Accent and primary likewise copy the action and button colours at this moment.
            _AccentColor = _ActionButtonColor;

            _PrimaryBackColor = GreyColor1;
            _PrimaryColor = _NormalButtonColor;

            // Every field is set before notifying, so handlers never read a half-built palette.
            OnColorsChanged();
        }

        public void TwoColorScheme(Color primary, Color accent)
        {
            // Only the primary, back, text and accent fields change here; the per-page and button
            // fields keep their values but are hidden by the getters while the flag is true.
            _PrimaryColor = primary;
            _PrimaryBackColor = ControlUtils.Lighten(primary, 0.8);
            // Text is reset to black, so a custom NormalTextColor does not survive the switch.
            // GetBrightness is HSL lightness, (max + min) / 2 of the channels: navy (0,0,128)
            // gives (0.502 + 0) / 2 ≈ 0.25, below 0.45, so the accent text becomes white.
            _NormalTextColor = Color.Black;

            // if the accent color is dark, use a white accent text color
            // otherwise, use black
            _AccentTextColor = accent.GetBrightness() < 0.45 ? Color.White : Color.Black;
            _AccentColor = accent;

            // The flag is set before notifying so handlers already see the derived two-colour
            // getters.
            _TwoColorScheme = true;

            OnColorsChanged();
        }

        public bool IsTwoColorScheme
        {
            get { return _TwoColorScheme; }
        }

        public Color MonitoringPageColor
        {
            // In two-colour mode all four page colours return the same PrimaryBackColor, and the
            // stored page value is returned only in multi-colour mode.
            get { return _TwoColorScheme ? _PrimaryBackColor : _MonitoringPageColor; }
            set
            {
                _MonitoringPageColor = value;
                OnColorsChanged();
            }
        }

        public Color ConfigurationPageColor
        {
            get { return _TwoColorScheme ? _PrimaryBackColor : _ConfigurationPageColor; }
            set
            {
                _ConfigurationPageColor = value;
                OnColorsChanged();
            }
        }

        public Color ArchivePageColor
        {
            get { return _TwoColorScheme ? _PrimaryBackColor : _ArchivePageColor; }
            set
            {
                _ArchivePageColor = value;
                OnColorsChanged();
            }
        }

        public Color NotifyPageColor
        {
            get { return _TwoColorScheme ? _PrimaryBackColor : _NotifyPageColor; }
            set
            {
                _NotifyPageColor = value;
                OnColorsChanged();
            }
        }

        public Color NormalTextColor
        {
            get { return _NormalTextColor; }
            set
            {
                _NormalTextColor = value;
                OnColorsChanged();
            }
        }

        public Color NormalButtonColor
        {
            // Button, action and slider getters follow the same rule: primary or back colour in
            // two-colour mode, their own field otherwise.
            get { return _TwoColorScheme ? _PrimaryColor : _NormalButtonColor; }
            set
            {
                _NormalButtonColor = value;
                OnColorsChanged();
            }
        }

        public Color DisabledColor
        {
            get { return _DisabledColor; }
            set
            {
                _DisabledColor = value;
                OnColorsChanged();
            }
        }

        public Color PrimaryColor
        {
            get { return _PrimaryColor; }
            set
            {
                _PrimaryColor = value;
                OnColorsChanged();
            }
        }

        public Color PrimaryBackColor
        {
            get { return _PrimaryBackColor; }
            set
            {
                _PrimaryBackColor = value;
                OnColorsChanged();
            }
        }


        public Color AccentColor
        {
            get { return _AccentColor; }
            set
            {
                _AccentColor = value;
                OnColorsChanged();
            }
        }

        public Color AccentTextColor
        {
            get { return _AccentTextColor; }
            set
            {
                _AccentTextColor = value;
                OnColorsChanged();
            }
        }


        public Color PushedButtonColor
        {
            // Pushed, selection and highlight colours all become the accent in two-colour mode.
            get { return _TwoColorScheme ? _AccentColor : _PushedButtonColor; }
            set
            {
                _PushedButtonColor = value;
                OnColorsChanged();
            }
        }

        public Color ActionButtonColor
        {
            get { return _TwoColorScheme ? _PrimaryColor : _ActionButtonColor; }
            set
            {
                _ActionButtonColor = value;
                OnColorsChanged();
            }
        }

        public Color SliderBaseColor
        {
            get { return _TwoColorScheme ? _PrimaryBackColor : _SliderBaseColor; }
            set
            {
                _SliderBaseColor = value;
                OnColorsChanged();
            }
        }

        public Color SelectionColor
        {
            get { return _TwoColorScheme ? _AccentColor : _SelectionColor; }
            set
            {
                _SelectionColor = value;
                OnColorsChanged();
            }
        }

        public Color HighlightColor
        {
            get { return _TwoColorScheme ? _AccentColor : _HighlightColor; }
            set
            {
                _HighlightColor = value;
                OnColorsChanged();
            }
        }

        /// <summary>
        /// A null control returns at once, so callers may pass an unchecked reference.
        /// </summary>
        public void Apply(Control c)
        {
            if (c == null)
                return;

            // A control that implements IApplyColorSettings gets no automatic ForeColor; it must
            // set its own colours from this instance.
            IApplyColorSettings ac = c as IApplyColorSettings;
            if (ac != null)
                ac.ApplyColorSettings(this);
            else
            {
                // default normal for all child controls also
                c.ForeColor = _NormalTextColor;
            }

            // Recursion depth equals the nesting depth of the control tree.
            foreach (Control ctrl in c.Controls)
                Apply(ctrl);

            // Runs after all children are styled, letting a control adjust results that its
            // children's colours depend on.
            IAfterApplyColorSettings aac = c as IAfterApplyColorSettings;
            if (aac != null)
                aac.AfterApplyColorSettings(this);
        }

        #region Colors Changed Event

        public event EventHandler ColorsChanged;

        private void OnColorsChanged()
        {
            // Raised synchronously with EventArgs.Empty, even when a setter stores the value
            // already held.
            if (ColorsChanged != null)
                ColorsChanged(this, EventArgs.Empty);
        }

        #endregion
    }

}
