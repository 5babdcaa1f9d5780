// Stand-in for the Windows Firewall COM type library NetFwTypeLib (hnetcfg.dll, netfw.idl), which
// the installer (015) reaches through an interop assembly. Interface declarations only, with the
// library's interface IDs and dispatch IDs, and only the members the installer calls; the objects
// come from the ProgIDs HNetCfg.FwMgr / HNetCfg.FwAuthorizedApplication and act on Windows.
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwMgr
    {
        [DispId(1)]
        INetFwPolicy LocalPolicy { get; }
    }

    [ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwPolicy
    {
        [DispId(1)]
        INetFwProfile CurrentProfile { get; }
    }

    [ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwProfile
    {
        [DispId(10)]
        INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    [ComImport, Guid("644EFD52-CCF9-486C-97A2-39F352570B30"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwAuthorizedApplications
    {
        [DispId(2)]
        void Add(INetFwAuthorizedApplication app);
    }

    [ComImport, Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwAuthorizedApplication
    {
        [DispId(1)]
        string Name { get; set; }

        [DispId(2)]
        string ProcessImageFileName { get; set; }

        [DispId(6)]
        bool Enabled { get; set; }
    }
}
