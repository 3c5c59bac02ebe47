using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Garrilin;
using Selrefen.ObjectData;
using Selrefen.Controls.Wizards;

namespace SetupPages
{
  /// <summary>Contains all information needed to setup and display a camera.</summary>
  public class CameraSetupState
  {
    public readonly CameraManager Manager;
    public readonly CameraDevice Device;
    public readonly CameraInformation Camera;
    public CameraSetupState(CameraManager manager, CameraDevice device)
    {
      Manager = manager;
      Device = device;
      Camera = (device == null) ? null : Device.Camera;
    } // CameraSetupState constructor
  } // CameraSetupState
} // namespace SetupPages
