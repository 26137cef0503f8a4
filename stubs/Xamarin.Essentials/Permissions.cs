// Stand-in for Xamarin.Essentials' Permissions: runtime permissions as the device's user grants
// them. A request asks the user (EssentialsDevice.PermissionRequested) unless it is granted
// already; a granted permission is remembered, a denied one is asked again next time.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            /// <summary>
            /// The name the device knows the permission by.
            /// </summary>
            protected abstract string Name { get; }

            public Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(EssentialsDevice.GetPermission(Name));
            }

            /// <summary>
            /// Requests made while the person is still being asked wait for that same answer,
            /// as the system shows one dialog.
            /// </summary>
            public Task<PermissionStatus> RequestAsync()
            {
                var status = EssentialsDevice.GetPermission(Name);
                if (status == PermissionStatus.Granted)
                    return Task.FromResult(status);
                return EssentialsDevice.Request(Name, Ask);
            }

            private async Task<PermissionStatus> Ask()
            {
                var ask = EssentialsDevice.PermissionRequested;
                var allowed = ask != null && await ask(Name);
                var status = allowed ? PermissionStatus.Granted : PermissionStatus.Denied;
                EssentialsDevice.SetPermission(Name, status);
                return status;
            }
        }

        public class LocationWhenInUse : BasePermission
        {
            protected override string Name => nameof(LocationWhenInUse);
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted,
    }
}
