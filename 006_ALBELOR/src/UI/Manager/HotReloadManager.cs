#nullable enable
using System;

// Hot reload calls UpdateApplication after it applied changed code.
[assembly: System.Reflection.Metadata.MetadataUpdateHandler(typeof(ALBELOR.UI.Manager.HotReloadManager))]

namespace ALBELOR.UI.Manager;

internal static class HotReloadManager
{
    /// <summary>
    /// The changed types are ignored; the whole application is told to reload, and nothing happens
    /// when there is no base instance.
    /// </summary>
    public static void UpdateApplication(Type[] types)
    {
        Application.BaseInstance?.OnHotReload();
    }
}
