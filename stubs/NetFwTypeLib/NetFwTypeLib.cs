// Stand-in for NetFwTypeLib, the COM interop assembly that Visual Studio generates from the Windows Firewall type
// library (hnetcfg.dll); no package serves it. Written for this project: the interfaces of the type library that
// 016 WelmeRel.FireWallControl uses, as dual COM interfaces in the library's member order, so on Windows the
// objects of HNetCfg.FwMgr / HNetCfg.FWOpenPort / HNetCfg.FWAuthorizedApplication bind to them. Where these COM
// classes are not registered (Mono on Linux), Type.GetTypeFromProgID gives null and the callers report that
// firewall control is not supported. Compiled into WelmeRel.FireWallControl by its project file.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
	public enum NET_FW_IP_PROTOCOL_
	{
		NET_FW_IP_PROTOCOL_TCP = 6,
		NET_FW_IP_PROTOCOL_UDP = 17,
		NET_FW_IP_PROTOCOL_ANY = 256
	}

	public enum NET_FW_IP_VERSION_
	{
		NET_FW_IP_VERSION_V4 = 0,
		NET_FW_IP_VERSION_V6 = 1,
		NET_FW_IP_VERSION_ANY = 2
	}

	public enum NET_FW_SCOPE_
	{
		NET_FW_SCOPE_ALL = 0,
		NET_FW_SCOPE_LOCAL_SUBNET = 1,
		NET_FW_SCOPE_CUSTOM = 2
	}

	public enum NET_FW_PROFILE_TYPE_
	{
		NET_FW_PROFILE_DOMAIN = 0,
		NET_FW_PROFILE_STANDARD = 1,
		/// <summary>
		/// The generated interop assembly also has NET_FW_PROFILE_TYPE_MAX = 3, and likewise a _MAX
		/// member in the IP version and scope enums, which this stub leaves out.
		/// </summary>
		NET_FW_PROFILE_CURRENT = 2
	}

	[ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INetFwMgr
	{
		[DispId(1)] INetFwPolicy LocalPolicy { get; }
		[DispId(2)] NET_FW_PROFILE_TYPE_ CurrentProfileType { get; }
		[DispId(3)] void RestoreDefaults();
		[DispId(4)] void IsPortAllowed(string imageFileName, NET_FW_IP_VERSION_ ipVersion, int portNumber, string localAddress, NET_FW_IP_PROTOCOL_ ipProtocol, out object allowed, out object restricted);
		[DispId(5)] void IsIcmpTypeAllowed(NET_FW_IP_VERSION_ ipVersion, string localAddress, byte type, out object allowed, out object restricted);
	}

	[ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INetFwPolicy
	{
		[DispId(1)] INetFwProfile CurrentProfile { get; }
		[DispId(2)] INetFwProfile GetProfileByType(NET_FW_PROFILE_TYPE_ profileType);
	}

	[ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INetFwProfile
	{
		[DispId(1)] NET_FW_PROFILE_TYPE_ Type { get; }
		[DispId(2)] bool FirewallEnabled { get; set; }
		[DispId(3)] bool ExceptionsNotAllowed { get; set; }
		[DispId(4)] bool NotificationsDisabled { get; set; }
		[DispId(5)] bool UnicastResponsesToMulticastBroadcastDisabled { get; set; }
		/// <summary>
		/// RemoteAdminSettings, IcmpSettings and Services are typed as plain object in this stub,
		/// whereas the generated interop assembly types them as INetFwRemoteAdminSettings,
		/// INetFwIcmpSettings and INetFwServices, so their members cannot be called through typed
		/// interfaces here.
		/// </summary>
		[DispId(6)] object RemoteAdminSettings { [return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(7)] object IcmpSettings { [return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(8)] INetFwOpenPorts GloballyOpenPorts { get; }
		[DispId(9)] object Services { [return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(10)] INetFwAuthorizedApplications AuthorizedApplications { get; }
	}

	[ComImport, Guid("E0483BA0-47FF-4D9C-A6D6-7741D0B195F7"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INetFwOpenPort
	{
		[DispId(1)] string Name { get; set; }
		[DispId(2)] NET_FW_IP_VERSION_ IpVersion { get; set; }
		[DispId(3)] NET_FW_IP_PROTOCOL_ Protocol { get; set; }
		[DispId(4)] int Port { get; set; }
		[DispId(5)] NET_FW_SCOPE_ Scope { get; set; }
		[DispId(6)] string RemoteAddresses { get; set; }
		[DispId(7)] bool Enabled { get; set; }
		[DispId(8)] bool BuiltIn { get; }
	}

	[ComImport, Guid("C0E9D7FA-E07E-430A-B19A-090CE82D92E2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INetFwOpenPorts : IEnumerable
	{
		[DispId(1)] int Count { get; }
		[DispId(2)] void Add(INetFwOpenPort port);
		[DispId(3)] void Remove(int portNumber, NET_FW_IP_PROTOCOL_ ipProtocol);
		[DispId(4)] INetFwOpenPort Item(int portNumber, NET_FW_IP_PROTOCOL_ ipProtocol);
		[DispId(-4)] new IEnumerator GetEnumerator();
	}

	[ComImport, Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INetFwAuthorizedApplication
	{
		[DispId(1)] string Name { get; set; }
		[DispId(2)] string ProcessImageFileName { get; set; }
		[DispId(3)] NET_FW_IP_VERSION_ IpVersion { get; set; }
		[DispId(4)] NET_FW_SCOPE_ Scope { get; set; }
		[DispId(5)] string RemoteAddresses { get; set; }
		[DispId(6)] bool Enabled { get; set; }
	}

	[ComImport, Guid("644EFD52-CCF9-486C-97A2-39F352570B30"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INetFwAuthorizedApplications : IEnumerable
	{
		[DispId(1)] int Count { get; }
		[DispId(2)] void Add(INetFwAuthorizedApplication app);
		[DispId(3)] void Remove(string imageFileName);
		[DispId(4)] INetFwAuthorizedApplication Item(string imageFileName);
		[DispId(-4)] new IEnumerator GetEnumerator();
	}
}
