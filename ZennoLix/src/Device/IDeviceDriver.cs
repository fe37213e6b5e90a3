/*
 * Declares the device operations: login that reports a lockout duration, logout, file search,
 * upload, delete, reboot, the UPnP description address and settings.
 */
using System;
using ZennoLix.Net;

namespace ZennoLix.Device
{
	public interface IDeviceDriver
	{
		ReturnCode Login(string password, out int lockoutDuration);

		bool Logout();

		DeviceFile[] FindFile(DeviceFile target, bool recursive);

		/// <summary>
		/// target is passed by ref, so an implementation can replace the caller's DeviceFile.
		/// </summary>
		bool Upload(string source, ref DeviceFile target, CheckAbortDelegate isAbort);

		bool DeleteFiles(DeviceFile[] files);

		bool Reboot();

		System.Uri UpnpDescriptionUri();

		string[] GetSettings();
	}
}
