/*
 * Void handler signature taking the sender and ApplicationUpdateFailedEventArgs.
 */
using System.Web;
using Selrefen.Common;

namespace Selrefen.Interop {
    public delegate void ApplicationUpdateFailedEventHandler(object sender, ApplicationUpdateFailedEventArgs e);
}
