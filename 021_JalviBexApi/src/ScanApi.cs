namespace JalviBex.Api
{
	using System;
	using System.Runtime.InteropServices;
	using System.Text;

	using JalviBex.OneClient;
	using JalviBex.Tools;
	using NLog;

	/// <summary>
	/// One scan session of the scanning service: starts, aborts and cleans scans and reports their
	/// progress. Creating it throws ScanApiException when the library cannot be loaded or the
	/// session cannot be created.
	/// </summary>
	public sealed class ScanApi : IScanApi, IDisposable
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// A null _dll means the session is disposed, and Dispose returns early on it.
		/// </summary>
		private ScanApiDll _dll;
		private IntPtr _handle;
		private readonly Action<bool> _connectionStateChanged;

		/// <summary>
		/// Both callbacks are kept in fields so native code can call them for as long as the
		/// handle lives.
		/// </summary>
		private readonly ScanApiDll.ProgressCallback _progressCallback;
		private readonly ScanApiDll.ConnectionStateChangedCallback _connectionCallback;

		public ScanApi(Action<bool> connectionStateChanged)
		{
			try
			{
				_dll = new ScanApiDll();
			}
			catch (Exception e)
			{
				throw new ScanApiException(ScanApiError.CannotLoadDll, e);
			}

			_connectionStateChanged = connectionStateChanged;
			// The callbacks are assigned before CreateHandle because the library gets them there
			// and may call them as soon as the handle exists.
			_progressCallback = OnNativeProgress;
			_connectionCallback = OnNativeConnectionStateChanged;

			ScanApiError error = ScanApiError.Success;
			_handle = _dll.CreateHandle(Resolvers.CurrentNamespace, ref error, _progressCallback, _connectionCallback, IntPtr.Zero);
			if (_handle == IntPtr.Zero || error != ScanApiError.Success)
			{
				// The caller never receives this object, so the library and any handle are
				// released here before throwing.
				Dispose();
				// A failing code is reported as it is. A zero handle that came with Success is
				// reported as InvalidHandle.
				throw new ScanApiException(error == ScanApiError.Success ? ScanApiError.InvalidHandle : error);
			}
		}

		public ScanApiError LastError { get; private set; }

		public event EventHandler<ScanApiProgressEventArgs> OnProgress;

		public bool StartScanning(ScanApiConfig config)
		{
			// Each start uses its own config handle. The finally frees it whether applying the
			// settings, starting or neither fails.
			IntPtr configHandle = _dll.CreateConfigHandle();
			if (configHandle == IntPtr.Zero)
			{
				LastError = ScanApiError.InvalidConfig;
				return false;
			}

			try
			{
				// StartScan runs only when every setting was applied. The first failing code
				// becomes LastError.
				LastError = ApplyConfig(configHandle, config);
				if (LastError == ScanApiError.Success)
				{
					LastError = _dll.StartScan(_handle, configHandle);
				}
			}
			finally
			{
				_dll.DeleteConfigHandle(configHandle);
			}

			return LastError == ScanApiError.Success;
		}

		public bool AbortScan()
		{
			LastError = _dll.AbortScan(_handle);
			return LastError == ScanApiError.Success;
		}

		public bool RemoveInfections(string infections)
		{
			// The size is the UTF-8 byte count, not the char count: "é" counts 2. A null list
			// counts 0.
			LastError = _dll.RemoveInfections(_handle, infections, Utf8Size(infections));
			return LastError == ScanApiError.Success;
		}

		public bool UpdateRemovalResults(string infections)
		{
			LastError = _dll.UpdateCleaningResults(_handle, infections, Utf8Size(infections));
			return LastError == ScanApiError.Success;
		}

		public string GetScanReports(ref string jsonReport)
		{
			// Both strings are allocated by the library and freed in the finally, even when the
			// call failed. On failure jsonReport keeps its prior value.
			LastError = _dll.GetScanningReport(_handle, out IntPtr htmlReportPath, out IntPtr json);
			try
			{
				if (LastError != ScanApiError.Success)
				{
					return null;
				}

				jsonReport = MarshalExtensions.PtrToStringUtf8(json);
				// The HTML path is read as UTF-16, while the JSON is read as UTF-8.
				return Marshal.PtrToStringUni(htmlReportPath);
			}
			finally
			{
				if (htmlReportPath != IntPtr.Zero)
				{
					_dll.FreeString(htmlReportPath);
				}

				if (json != IntPtr.Zero)
				{
					_dll.FreeString(json);
				}
			}
		}

		/// <summary>
		/// Clears the reputation cache of the scanning service; throws ScanApiException on failure.
		/// </summary>
		public static void ResetKarmaCache()
		{
			// This method loads its own library instance, independent of any session, and the
			// using block unloads it.
			ScanApiDll dll;
			try
			{
				dll = new ScanApiDll();
			}
			catch (Exception e)
			{
				throw new ScanApiException(ScanApiError.CannotLoadDll, e);
			}

			using (dll)
			{
				ScanApiError error = dll.ResetKarmaCache(Resolvers.CurrentNamespace);
				if (error != ScanApiError.Success)
				{
					throw new ScanApiException(error);
				}
			}
		}

		public void Dispose()
		{
			// Repeated calls do nothing.
			if (_dll == null)
			{
				return;
			}

			if (_handle != IntPtr.Zero)
			{
				// The handle is deleted before the library is unloaded, because DeleteHandle is
				// code of that library.
				_dll.DeleteHandle(_handle);
				_handle = IntPtr.Zero;
			}

			_dll.Dispose();
			_dll = null;
		}

		private ScanApiError ApplyConfig(IntPtr config, ScanApiConfig options)
		{
			// The steps run in this order and stop at the first failing code. Later settings are
			// then not applied.
			var steps = new Func<ScanApiError>[]
			{
				() => _dll.SetActionOnInfection(config, options.AutomaticCleaningAction),
				() => _dll.SetScanType(config, options.ScanType),
				() => _dll.ScanOnlyKnownFilesTypes(config, options.ScanOnlyKnownFileTypes),
				() => _dll.ScanInsideCompressedFiles(config, options.ScanInsideCompressedFiles),
				() => _dll.EnableHighPriorityScanning(config, options.HighPriorityScanning),
				() => _dll.SetIncludedExtensions(config, options.IncludedExtensions),
				() => _dll.SetExcludedExtensions(config, options.ExcludedExtensions),
				() => _dll.SetApplicationName(config, options.ApplicationName),
				() => _dll.SetSourceName(config, options.SourceName),
				() => _dll.SetObjectName(config, options.ObjectName),
				() => _dll.SetObjectHandle(config, options.ObjectHandle),
				() => _dll.SetObjectSize(config, options.ObjectSize),
				() => _dll.SetArchiveMaxNestedDepth(config, options.ArchiveMaxNestedDepth),
				() => _dll.EnableVirusScanning(config, options.ScanViruses),
				() => _dll.EnableSpywareScanning(config, options.ScanSpyware),
				() => _dll.EnableRiskwareScanning(config, options.ScanRiskware),
				() => _dll.SetInfectionCallbackLimit(config, options.InfectionCallbackLimit),
				() => _dll.SetUnscannedFilesInReportLimit(config, options.UnscannedFilesInReportLimit),
				() => _dll.SetProgressInterval(config, options.ProgressInterval),
			};

			foreach (Func<ScanApiError> step in steps)
			{
				ScanApiError error = step();
				if (error != ScanApiError.Success)
				{
					return error;
				}
			}

			// A null PathsToScan adds no folders. Each path is a separate call, and the first
			// failure stops the rest.
			foreach (string path in options.PathsToScan ?? new string[0])
			{
				ScanApiError error = _dll.SetFolderToScan(config, path);
				if (error != ScanApiError.Success)
				{
					return error;
				}
			}

			return ScanApiError.Success;
		}

		private static UIntPtr Utf8Size(string text)
		{
			return new UIntPtr((uint) (text == null ? 0 : Encoding.UTF8.GetByteCount(text)));
		}

		private void OnNativeProgress(ScanProgressEventType eventType, string data, UIntPtr dataSize, IntPtr context)
		{
			try
			{
				// Exceptions are logged here so none unwinds into the native caller. dataSize and
				// context are not used.
				OnProgress?.Invoke(this, new ScanApiProgressEventArgs { Type = eventType, Content = data });
			}
			catch (Exception e)
			{
				_logger.Error(e, "Scan progress handler failed");
			}
		}

		private void OnNativeConnectionStateChanged(bool isConnected, IntPtr context)
		{
			try
			{
				_connectionStateChanged?.Invoke(isConnected);
			}
			catch (Exception e)
			{
				_logger.Error(e, "Connection state handler failed");
			}
		}
	}
}
