/*
 * Base of the wrappers that create a DirectShow or Windows Media COM object from its class id.
 */
using System;

namespace Selrefen.DirectShow
{
	public class ComImportClass
	{
		protected static object CreateInstance(Guid clsid)
		{
			Type type = Type.GetTypeFromCLSID(clsid);
			return type == null ? null : Activator.CreateInstance(type);
		}
	}
}
