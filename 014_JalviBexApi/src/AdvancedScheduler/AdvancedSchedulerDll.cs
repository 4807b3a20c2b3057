/*
 * Wraps a native scheduler library. The constructor loads it and binds each needed export to a
 * delegate, and callers invoke those delegates with a handle obtained from Create. Most exports
 * are exposed directly. Task creation goes through AddOrUpdateLocalTask, which copies a
 * TaskDefinition into a native-layout struct and builds a zero-terminated array of string pointers
 * for its parameters. ErrorAsString reads error text back from the library. Dispose releases the
 * loader that all the delegates were resolved from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using JalviBex.Utils;

namespace JalviBex.Api.AdvancedScheduler
{
    internal sealed class AdvancedSchedulerDll : IDisposable
    {
        private const string DllName32 = "fs_advanced_scheduler_api_32.dll";
        private const string DllName64 = "fs_advanced_scheduler_api_64.dll";

        /// <summary>
        /// Owns the loaded library; every delegate field below is resolved through it, and Dispose
        /// releases it.
        /// </summary>
        private readonly DllLoader _loader;

        public readonly CreatePtr Create;
        public readonly DeletePtr Delete;
        private readonly AddOrUpdateLocalTaskPtr AddOrUpdateLocalTaskInternal;
        public DeleteLocalTaskPtr DeleteLocalTask;


        public GetLocalTaskExecutionTimePtr GetLocalTaskNextExecutionTime;
        public GetLocalTaskExecutionTimePtr GetLocalTaskLastExecutionTime;

        private ErrorAsStringPtr ErrorAsStringInternal;
        /// <summary>
        /// Set by the first Dispose, so a repeated call returns without disposing the loader twice.
        /// </summary>
        private volatile bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _loader.Dispose();
        }

        public AdvancedSchedulerDll()
        {
            _loader = new DllLoader(DllName32, DllName64, true);

            // Each export is bound by its exact exported name; the two time getters share one
            // delegate type because their signatures match.
            Create = _loader.ResolveFunction<CreatePtr>("FsAdvSchedApi_Create");
            Delete = _loader.ResolveFunction<DeletePtr>("FsAdvSchedApi_Delete");
            AddOrUpdateLocalTaskInternal = _loader.ResolveFunction<AddOrUpdateLocalTaskPtr>("FsAdvSchedApi_AddOrUpdateLocalTask");
            DeleteLocalTask = _loader.ResolveFunction<DeleteLocalTaskPtr>("FsAdvSchedApi_DeleteLocalTask");
            GetLocalTaskNextExecutionTime = _loader.ResolveFunction<GetLocalTaskExecutionTimePtr>("FsAdvSchedApi_GetLocalTaskNextExecutionTime");
            GetLocalTaskLastExecutionTime = _loader.ResolveFunction<GetLocalTaskExecutionTimePtr>("FsAdvSchedApi_GetLocalTaskLastExecutionTime");

            ErrorAsStringInternal = _loader.ResolveFunction<ErrorAsStringPtr>("FsAdvSchedApi_ErrorAsString");
        }


        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate AdvancedSchedulerErrorCode AddOrUpdateLocalTaskPtr(nint handle, ref InternalTaskDefinition taskDefinition);

        public AdvancedSchedulerErrorCode AddOrUpdateLocalTask(nint handle, TaskDefinition taskDefinition)
        {
            // Fields are copied one by one, and the delay is cast from TotalSeconds to uint, which
            // drops fractions: 90.7 seconds becomes 90.
            var internalDef = new InternalTaskDefinition
            {
                Id = taskDefinition.Id,
                CronExpression = taskDefinition.CronExpression,
                Description = taskDefinition.Description,
                Type = taskDefinition.Type,
                MinimalDelayBetweenTasksInSeconds = (uint)taskDefinition.MinimalDelayBetweenRuns.TotalSeconds,
                Randomize = taskDefinition.RandomizeStartTime,
                RemoveAfterExecution = taskDefinition.RemoveAfterExecution,
                StartWhenAvailable = taskDefinition.StartWhenAvailable,
                Active = taskDefinition.IsActive

            };
            // Each parameter is copied to unmanaged UTF-16 memory, with null entries stored as
            // empty strings, and a zero pointer is appended as a terminator. ToList runs the
            // copies once, so the same pointers are both sent and freed. With no Params the result
            // is null and the struct's Params field stays zero.
            IEnumerable<nint> argsToCleanup = taskDefinition.Params?.Select(p => Marshal.StringToHGlobalUni(p ?? ""))?.Append(IntPtr.Zero)?.ToList() ?? default;

            try
            {
                // The pointers are flattened into bytes at the process pointer size: two
                // parameters on a 64-bit process give three pointers and 24 bytes. An empty Params
                // list still yields one zero pointer, so the native side gets an empty terminated
                // array.
                if (argsToCleanup?.SelectMany(item =>
                        (IntPtr.Size < 8) ? BitConverter.GetBytes(((IntPtr)item).ToInt32()) : BitConverter.GetBytes(((IntPtr)item).ToInt64())
                         ).ToArray() is byte[] arr && arr.Length > 0)
                {
                    internalDef.Params = Marshal.AllocHGlobal(arr.Length);
                    Marshal.Copy(arr, 0, internalDef.Params, arr.Length);
                }
                // The native call must finish before the finally block frees the array and the
                // strings it reads.
                return AddOrUpdateLocalTaskInternal(handle, ref internalDef);
            }
            finally
            {
                // The pointer array is freed first, then each string; the appended zero entry is
                // also passed to FreeHGlobal, which ignores a zero pointer.
                if (internalDef.Params != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(internalDef.Params);
                }
                if (argsToCleanup != null)
                    foreach (var item in argsToCleanup)
                    {
                        Marshal.FreeHGlobal(item);
                    }

            }
        }

        /// <summary>
        /// Returns a native handle for the given namespace; the caller treats a zero result as
        /// failure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate nint CreatePtr([In] string nameSpace);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate AdvancedSchedulerErrorCode DeleteLocalTaskPtr(nint handle, string taskId);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate AdvancedSchedulerErrorCode DeletePtr([In] nint handle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate nint ErrorAsStringPtr(AdvancedSchedulerErrorCode error);

        /// <summary>
        /// Writes the time into the out parameter, which the caller reads as Unix seconds.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate AdvancedSchedulerErrorCode GetLocalTaskExecutionTimePtr(nint handle, string taskId, out long time);

        /// <summary>
        /// Reads the returned pointer as a null-terminated UTF-16 string.
        /// </summary>
        public string ErrorAsString(AdvancedSchedulerErrorCode error)
        {
            return Marshal.PtrToStringUni(ErrorAsStringInternal(error));
        }


        /// <summary>
        /// Fields are marshalled in declaration order, strings as UTF-16 pointers and each bool as
        /// one byte. The order and types must match the native struct, not the order used when
        /// filling it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        private struct InternalTaskDefinition
        {
            public string Id;
            public string CronExpression;
            public string Type;
            public string Description;
            public IntPtr Params;
            public uint MinimalDelayBetweenTasksInSeconds;
            [MarshalAs(UnmanagedType.U1)]
            public bool Randomize;
            [MarshalAs(UnmanagedType.U1)]
            public bool RemoveAfterExecution;
            [MarshalAs(UnmanagedType.U1)]
            public bool StartWhenAvailable;
            [MarshalAs(UnmanagedType.U1)]
            public bool Active;

        }
    }
}
