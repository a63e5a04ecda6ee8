/*
 * Runs methods from external .NET libraries by loading copies of them from a DllCache folder under
 * the application's base directory. Keeping the original file out of use lets it be replaced while
 * the engine is running. There is one DllManager per library path. Its FileSystemWatcher makes a
 * new numbered copy whenever the file's write time changes, and every new call goes to the newest
 * copy. A single dispatch method may run at a time; when it returns without error, the
 * StartDispatch event fires to start it again. Initialize must run first, because the static log
 * it sets is used by the rest of the class.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;

namespace CTI32Engine
{
	public class DllManager
	{
		public enum CallType
		{
			Normal,
			DispatchStart,
			DispatchStop
		}
		
		/// <summary>
		/// One cached copy of the library. Indexer equals the copy's position in alDLLInstances,
		/// and CallCount counts the calls in progress on it.
		/// </summary>
		private class DllInstance
		{
			public DllManager DllMananger;
			public string DllCacheName;
			public int CallCount;
			public DateTime LastWriteTimeUtc;
			public int Indexer;
			public DllInstance(DllManager dllManager, string dllCacheName, DateTime lastWriteTimeUtc, int indexer)
			{
				DllMananger						 = dllManager;
				DllCacheName					 = dllCacheName;
				LastWriteTimeUtc			 = lastWriteTimeUtc;
				Indexer                  = indexer;
			}
		}

		/// <summary>
		/// Static, so the handlers are shared by the managers of every library.
		/// </summary>
		public static event StartDispatch StartDispatch;
		public static event StopDispatch StopDispatch;

		private static Log log;
		/// <summary>
		/// Keyed by full path in lower case, mapping to that library's DllManager.
		/// </summary>
		private static Hashtable _loadedDlls  = new Hashtable();
		private static string    _cacheDirectory = "";
		private static object    SyncRoot   = new object();
		/// <summary>
		/// Set by Shutdown and checked only before the dispatch method is restarted.
		/// </summary>
		private static bool _shuttingDown = false;
		private string _dllDirectory       = "";
		private string _dllFileNameNoExt   = "";
		private string _dllExtension       = "";
		private string _dllFullName        = "";
		private System.IO.FileSystemWatcher _watcher;
		private ArrayList alDLLInstances   = new ArrayList();
		private DllInstance _dllDispatchInstance = null;

		/// <summary>
		/// Deletes the cache folder and creates it again. Each failure is logged rather than
		/// thrown, so on a first run, when the folder does not exist yet, the delete error is
		/// logged and the create still runs.
		/// </summary>
		public static void Initialize(Log l)
		{
			log = l;
			// Clear the cache directory...
			try 
			{
				_cacheDirectory = AppDomain.CurrentDomain.BaseDirectory + @"DllCache";
				Directory.Delete(_cacheDirectory, true);
			}
			catch(Exception e)
			{
				log.Write("Error Attempting To Clear DLL Cache!  Error: " + e.Message);
			}
			// Re-create the cache directory...
			try 
			{
				Directory.CreateDirectory(_cacheDirectory);
			}
			catch(Exception e)
			{
				log.Write("Error Attempting To Create DLL Cache Directory!  Error: " + e.Message);
			}
			log.Write("DllManager Initialized");
		}

		/// <summary>
		/// Libraries are looked up by their full path in lower case, so one DllManager is shared
		/// per full path no matter the case the caller used.
		/// </summary>
		public static object InvokeCTIDllMethod(string dllName, string namespaceDotClass, string method, object[] parameters, CallType callType)
		{
			FileInfo fi = new FileInfo(dllName);
			if(!fi.Exists)
			{
				throw(new Exception("Error!  Dll Specified Does Not Exist!  Dll: " + dllName));
			}
			DllManager dllManager = null;
			// Lookup and insert happen under one lock, so two threads cannot both create a manager
			// for the same path; Hashtable.Add would throw on the second insert.
			lock(SyncRoot)
			{
				dllManager = (DllManager) _loadedDlls[fi.FullName.ToLower()];
				if(dllManager == null)
				{
					dllManager = new DllManager(fi);
					_loadedDlls.Add(fi.FullName.ToLower(), dllManager);
				}
			}
			// The call itself runs outside the global lock, so a slow method does not block calls
			// into other libraries.
			return(dllManager.InvokeCTIMethod(namespaceDotClass, method, parameters, callType));
		}

		/// <summary>
		/// Compares against each copy's full cache path, ignoring case, so the caller must pass the
		/// full path. Every mismatch is logged, and if no copy matches the method throws.
		/// </summary>
		public static string GetDllNameFromCacheName(string cacheName)
		{
			cacheName = cacheName.ToLower();
			log.Write("Attempting To Locate Original DLL from cacheName: " + cacheName);
			lock(SyncRoot)
			{
				DllManager dllManager = null;
				foreach(DictionaryEntry de in _loadedDlls)
				{
					dllManager = (DllManager)de.Value;
					foreach(DllInstance di in dllManager.alDLLInstances)
					{
						if(di.DllCacheName.ToLower() == cacheName)
						{
							return(dllManager._dllFullName);
						}
						else
						{
							log.Write("Mismatch: " + di.DllCacheName);
						}
					}
				}
			}
			throw(new Exception("Error Finding Dll Name!"));
		}

		public static void Shutdown()
		{
			_shuttingDown = true;
		}

		/// <summary>
		/// Makes the first cache copy before the watcher starts, so a call can be served as soon as
		/// construction ends. The watcher filters on the file name within its directory, and both
		/// Changed and Created go to DllChanged.
		/// </summary>
		private DllManager(FileInfo fi)
		{
			_dllDirectory     = fi.DirectoryName;
			_dllFullName      = fi.FullName;
			_dllExtension     = fi.Extension;
			_dllFileNameNoExt = Path.GetFileNameWithoutExtension(_dllFullName);
			NewCache(fi);
			_watcher = new FileSystemWatcher(_dllDirectory, Path.GetFileName(_dllFullName));
			_watcher.Changed += new FileSystemEventHandler(DllChanged);
			_watcher.Created += new FileSystemEventHandler(DllChanged);
			_watcher.EnableRaisingEvents = true;
			log.Write("DllManager Watching: " + _dllFullName);
		}

		private void NewCache(FileInfo fi)
		{
			lock(alDLLInstances.SyncRoot)
			{
				// The name comes from the count of copies so far: C:\plugins\Foo.dll is first
				// copied as FooV0.dll, then FooV1.dll. The copy overwrites any file already there.
				string cacheName = _dllFileNameNoExt + "V" + alDLLInstances.Count.ToString() + _dllExtension;
				string cacheFullName = Path.Combine(_cacheDirectory, cacheName);
				File.Copy(_dllFullName, cacheFullName, true);
				DllInstance di = new DllInstance(this, cacheFullName, fi.LastWriteTimeUtc, alDLLInstances.Count);
				alDLLInstances.Add(di);
			}
		}
		
		/// <summary>
		/// Waits 10 seconds on the watcher's thread so the write can finish. One write can raise
		/// several events, but each waits for the lock and compares against the newest copy's write
		/// time, so only the first of them makes a new copy.
		/// </summary>
		private void CheckReload()
		{
			Thread.Sleep(10000);
			lock(alDLLInstances.SyncRoot)
			{
				FileInfo fi = new FileInfo(_dllFullName);
				DllInstance diCurrent = (DllInstance) alDLLInstances[alDLLInstances.Count - 1];
				if(diCurrent.LastWriteTimeUtc != fi.LastWriteTimeUtc)
				{
					NewCache(fi);
					// A dispatch running on an older copy is asked to stop. The DispatchStart
					// finally block then restarts it, and the restarted dispatch picks up the
					// newest copy.
					if(_dllDispatchInstance != null)
					{
						// If we're changing the dispatch DLL, stop it so a new one can start...
						if(StopDispatch != null)
						{
							StopDispatch();
						}
					}
				}
			}
		}
		
		private void DllChanged(object sender, FileSystemEventArgs args)
		{
			log.Write(args.ChangeType + " " + args.FullPath);
			// The library may be locked or gone when the reload runs; the next change tries again.
			try
			{
				CheckReload();
			}
			catch(Exception e)
			{
				log.Write("Reload of " + _dllFullName + " failed: " + e.Message);
			}
		}

		private void DllRenamed(object sender, RenamedEventArgs args)
		{
			log.Write(args.ChangeType + " " + args.FullPath);
			CheckReload();
		}

		/// <summary>
		/// Chooses the method by the exact runtime types of the arguments. Type.GetTypeArray throws
		/// on a null argument, and a method that is not found leaves methodInfo null, so Invoke
		/// fails. Each call creates a new instance of the type through its parameterless
		/// constructor.
		/// </summary>
		private object InvokeCTIMethod(string namespaceDotClass, string method, object[] parameters, CallType callType)
		{
			DllInstance di = null;
			Assembly ass;
			Type[] types = Type.GetTypeArray(parameters);
			Type t;
			MethodInfo methodInfo;
			object o;
			bool exceptionOccured = false;
			switch (callType)
			{
				case CallType.Normal:
					lock(alDLLInstances.SyncRoot)
					{
						// The newest copy is taken under the lock and then held, so a reload
						// during this call does not change which copy the call uses.
						di = (DllInstance) alDLLInstances[alDLLInstances.Count - 1];
					}
					log.Write("Assembly Load: " + di.DllCacheName);
					Interlocked.Increment(ref di.CallCount);
					try
					{
						// Loading a path that is already loaded returns the existing assembly.
						// Each new cache path loads one more assembly, and older ones stay loaded
						// in the AppDomain.
						ass        = Assembly.LoadFile(di.DllCacheName);
						t          = ass.GetType(namespaceDotClass, true);
						methodInfo = t.GetMethod(method, types);
						o          = Activator.CreateInstance(t);
						log.Write("InvokeCTIMethod (Normal): " + namespaceDotClass + ", " + method + ", " + di.DllCacheName);
						return(methodInfo.Invoke(o, parameters));
					}
					catch(Exception e)
					{
						exceptionOccured = true;
						log.Write("Exception Caught: " + e.Message);
						log.Write("--------- Trace: " + e.StackTrace);
						// throw(e) restarts the exception's stack trace, which is why the original
						// trace is logged first.
						throw(e);
					}
					finally
					{
						Interlocked.Decrement(ref di.CallCount);
					}
				// Invoke blocks for as long as the dispatch method runs. Afterwards the finally
				// block clears the slot and calls the StartDispatch handlers on this same thread,
				// unless the method threw or Shutdown has been called.
				case CallType.DispatchStart:
					// Checked and taken under one lock, so two starts cannot both pass the check.
					lock(alDLLInstances.SyncRoot)
					{
						if(_dllDispatchInstance != null)
						{
							throw(new Exception("A Dispatch Instance Is Already Running!"));
						}
						_dllDispatchInstance = (DllInstance) alDLLInstances[alDLLInstances.Count - 1];
					}
					di = _dllDispatchInstance;
					log.Write("Assembly Load: " + di.DllCacheName);
					Interlocked.Increment(ref di.CallCount);
					try
					{
						ass        = Assembly.LoadFile(di.DllCacheName);
						t          = ass.GetType(namespaceDotClass, true);
						methodInfo = t.GetMethod(method, types);
						o          = Activator.CreateInstance(t);
						log.Write("InvokeCTIMethod (Dispatch Start): " + namespaceDotClass + ", " + method + ", " + di.DllCacheName);
						return(methodInfo.Invoke(o, parameters));
					}
					catch(Exception e)
					{
						exceptionOccured = true;
						log.Write("Exception Caught: " + e.Message);
						log.Write("--------- Trace: " + e.StackTrace);
						throw(e);
					}
					finally
					{
						Interlocked.Decrement(ref di.CallCount);
						_dllDispatchInstance = null;
						if(exceptionOccured)
						{
							log.Write("Not Restarting Dispatch Thread Due To Error...");
						}
						else if (!_shuttingDown && StartDispatch != null)
						{
							log.Write("Firing Event to Restart Dispatch Thread...");
							StartDispatch();
							log.Write("Back From Firing Event to Restart Dispatch Thread...");
						}
					}
				// Runs the stop method on the same cached copy as the running dispatch, so both
				// use the same loaded types. This check is not made under the lock.
				case CallType.DispatchStop:
					if(_dllDispatchInstance == null)
					{
						throw(new Exception("A Dispatch Instance Is Not Running!"));
					}
					di = _dllDispatchInstance;
					log.Write("Assembly Load: " + di.DllCacheName);
					Interlocked.Increment(ref di.CallCount);
					try
					{
						ass        = Assembly.LoadFile(di.DllCacheName);
						t          = ass.GetType(namespaceDotClass, true);
						methodInfo = t.GetMethod(method, types);
						o          = Activator.CreateInstance(t);
						log.Write("InvokeCTIMethod (Dispatch Stop): " + namespaceDotClass + ", " + method + ", " + di.DllCacheName);
						return(methodInfo.Invoke(o, parameters));
					}
					catch(Exception e)
					{
						exceptionOccured = true;
						log.Write("Exception Caught: " + e.Message);
						log.Write("--------- Trace: " + e.StackTrace);
						throw(e);
					}
					finally
					{
						Interlocked.Decrement(ref di.CallCount);
					}
				default:
					return(null);
			}
		}	
	}
}
