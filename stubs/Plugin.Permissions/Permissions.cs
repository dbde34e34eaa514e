// Stand-in for the Plugin.Permissions package (not served here): the status of each permission is
// what the host set with SetStatus<T> (default Granted); a request answers with that status.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
	public enum PermissionStatus
	{
		Denied,
		Granted
	}
}

namespace Plugin.Permissions
{
	public abstract class BasePermission
	{
	}

	public class LocationPermission : BasePermission
	{
	}

	public class CameraPermission : BasePermission
	{
	}

	public class PermissionsImplementation
	{
		readonly Dictionary<Type, PermissionStatus> status = new Dictionary<Type, PermissionStatus>();

		/// <summary>Host hook: what the user granted for permission T.</summary>
		public void SetStatus<T>(PermissionStatus value) where T : BasePermission, new()
		{
			lock (status)
				status[typeof(T)] = value;
		}

		public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
		{
			lock (status)
				return Task.FromResult(status.TryGetValue(typeof(T), out var s) ? s : PermissionStatus.Granted);
		}

		/// <summary>The user answers the prompt as the host set; the answer is the new status.</summary>
		public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() =>
			CheckPermissionStatusAsync<T>();
	}

	public static class CrossPermissions
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
	}
}
