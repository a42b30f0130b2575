/*
 * Wraps the macOS Security framework's Authorization Services through P/Invoke to ask the user for
 * administrator rights and to run a tool with those rights. Each public method creates its own
 * authorization reference, uses it, and frees any reference it created before returning, so no
 * state is shared between calls and neither method has to run first. Every native call counts a
 * status of zero as success, and failures are written to the console rather than thrown.
 */
using System;
using System.Runtime.InteropServices;

namespace ClientDraravo.Platforms.MacCatalyst
{
    public class MacOSAdminPrivileges
    {
        private const string SecurityFramework = "/System/Library/Frameworks/Security.framework/Security";

        [DllImport(SecurityFramework, EntryPoint = "AuthorizationCreate")]
        private static extern int AuthorizationCreate(IntPtr rights, IntPtr environment, AuthorizationFlags flags, out IntPtr authorization);

        [DllImport(SecurityFramework, EntryPoint = "AuthorizationFree")]
        private static extern int AuthorizationFree(IntPtr authorization, AuthorizationFlags flags);

        /// <summary>
        /// The rights set is passed by ref because the native function takes a pointer to it, and a
        /// zero authorizedRights asks for no copy of the granted rights back.
        /// </summary>
        [DllImport(SecurityFramework, EntryPoint = "AuthorizationCopyRights")]
        private static extern int AuthorizationCopyRights(IntPtr authorization, ref AuthorizationRights rights, IntPtr environment, AuthorizationFlags flags, IntPtr authorizedRights);

        [DllImport(SecurityFramework, EntryPoint = "AuthorizationExecuteWithPrivileges")]
        private static extern int AuthorizationExecuteWithPrivileges(IntPtr authorization, string pathToTool, AuthorizationFlags options, string[] arguments, IntPtr pipe);

        /// <summary>
        /// Returns true only when the administrator right is granted. The reference is freed in
        /// both branches, so ExecuteCommandWithPrivileges cannot reuse this grant and builds its
        /// own reference.
        /// </summary>
        public bool RequestAdminPrivileges()
        {
            var status = AuthorizationCreate(IntPtr.Zero, IntPtr.Zero, AuthorizationFlags.Defaults, out var authRef);
            // A zero status with a null reference still counts as failure.
            if (status != 0 || authRef == IntPtr.Zero)
            {
                Console.WriteLine("Authorization creation failed.");
                return false;
            }

            // One item: the administrator right. An empty set would succeed without granting anything.
            var item = new AuthorizationItem { name = Marshal.StringToHGlobalAnsi("system.privilege.admin") };
            var rights = new AuthorizationRights
            {
                count = 1,
                items = Marshal.AllocHGlobal(Marshal.SizeOf<AuthorizationItem>())
            };
            // Copies the item into the freshly allocated buffer, so no old structure needs
            // deleting.
            Marshal.StructureToPtr(item, rights.items, false);

            // InteractionAllowed lets the system prompt the user, and ExtendRights asks for rights
            // not already held. Together the flags are 1 | 2 = 3.
            status = AuthorizationCopyRights(authRef, ref rights, IntPtr.Zero, AuthorizationFlags.InteractionAllowed | AuthorizationFlags.ExtendRights, IntPtr.Zero);
            // The buffers are only needed during the call, so they are freed before the status is
            // checked.
            Marshal.FreeHGlobal(rights.items);
            Marshal.FreeHGlobal(item.name);

            if (status == 0)
            {
                Console.WriteLine("Admin privileges obtained successfully.");
                AuthorizationFree(authRef, AuthorizationFlags.Defaults);
                return true;
            }
            else
            {
                Console.WriteLine("Failed to obtain admin privileges.");
                AuthorizationFree(authRef, AuthorizationFlags.Defaults);
                return false;
            }
        }

        /// <summary>
        /// Results are reported only on the console, never returned. For example, arguments ["-l"]
        /// reach the native call as ["-l", null].
        /// </summary>
        public void ExecuteCommandWithPrivileges(string command, string[] arguments)
        {
            var status = AuthorizationCreate(IntPtr.Zero, IntPtr.Zero, AuthorizationFlags.Defaults, out var authRef);
            if (status != 0 || authRef == IntPtr.Zero)
            {
                Console.WriteLine("Authorization creation failed.");
                return;
            }

            // A zero pipe means no output stream is returned, so the tool's output is not read
            // here. The native call reads the arguments up to a null entry.
            status = AuthorizationExecuteWithPrivileges(authRef, command, AuthorizationFlags.Defaults, [.. arguments, null], IntPtr.Zero);

            if (status == 0)
            {
                Console.WriteLine("Command executed successfully with privileges.");
            }
            else
            {
                Console.WriteLine($"Failed to execute command with privileges. Error code: {status}");
            }

            AuthorizationFree(authRef, AuthorizationFlags.Defaults);
        }

        /// <summary>
        /// Bit flags that can be combined; Defaults is zero, so it adds nothing to a combination.
        /// </summary>
        [Flags]
        private enum AuthorizationFlags
        {
            Defaults = 0,
            InteractionAllowed = 1,
            ExtendRights = 2,
            PreAuthorize = 4
        }

        /// <summary>
        /// Mirrors the native rights set: a count, then a pointer to that many items laid out one
        /// after another.
        /// </summary>
        private struct AuthorizationRights
        {
            public uint count;
            public IntPtr items;
        }

        /// <summary>
        /// One right of the set: its name, then an optional value and flags.
        /// </summary>
        private struct AuthorizationItem
        {
            public IntPtr name;
            public nuint valueLength;
            public IntPtr value;
            public uint flags;
        }
    }
}
