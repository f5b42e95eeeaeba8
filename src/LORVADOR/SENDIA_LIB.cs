/*
 * Loads a native dialog DLL at runtime, binds eight of its exports to delegates, and exposes
 * wrappers that forward calls for one board. getdialoglib must succeed before any wrapper does
 * work. Until then, or after disposal, the wrappers return 0xA0004007 and End_Dialog does nothing.
 * Init_Dialog stores the board in act_board only when the native call returns zero, and every
 * later wrapper passes that board. Close_Dialog calls End_Dialog after a zero result, and Dispose
 * or freedialoglib releases the DLL handle.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LORVADOR
{
	public class SENDIA_LIB : IDisposable
	{
		/// <summary>
		/// Nonzero only after getdialoglib has resolved every export, so a wrapper that finds it
		/// nonzero can call any delegate.
		/// </summary>
		private IntPtr DialogLib = System.IntPtr.Zero;

		// Dialog DLL functions
		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
			private delegate UInt32 close_dialog_cam_t(int board);

		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
			private delegate UInt32 end_dialog_cam_t(int board);

		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
			private delegate UInt32 get_dialog_cam_t(int board, ref int mode,
													ref int trig, ref int roixmin, ref int roixmax, ref int roiymin, 
													ref int roiymax, ref int hbin,  ref int vbin, byte[] tab, int len);
		/// <summary>
		/// Init_Dialog always passes IntPtr.Zero as the second argument.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
			private delegate UInt32 init_dialog_cam_ext_t(int board, System.IntPtr SencamLib);

		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
			private delegate UInt32 lock_dialog_cam_t(int board, int mode);

		/// <summary>
		/// The title is a byte array that must end in a zero byte; Open_Dialog builds it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
			private delegate UInt32 open_dialog_cam_t(int board, System.IntPtr hWnd, int mode, byte[] title);

		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
			private delegate UInt32 set_dialog_cam_t(int board, int mode,
													int trig, int roixmin, int roixmax, int roiymin, int roiymax,
													int hbin,  int vbin, byte[] timeval);

		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
			private delegate UInt32 status_dialog_cam_t(int board, ref int hwnd, ref int status);

		private end_dialog_cam_t end_dialog_cam;
		private init_dialog_cam_ext_t init_dialog_cam_ext;
		private open_dialog_cam_t open_dialog_cam;
		private lock_dialog_cam_t lock_dialog_cam;
		private close_dialog_cam_t close_dialog_cam;
		private status_dialog_cam_t status_dialog_cam;
		private set_dialog_cam_t set_dialog_cam;
		/// <summary>
		/// This delegate is bound to the export GET_DIALOG_SETTINGS, not to a name ending in _CAM
		/// like the others.
		/// </summary>
		private get_dialog_cam_t get_dialog_cam;

		/// <summary>
		/// Loads the library named by the bytes in name, then looks up each export in a fixed
		/// order. Returns false if the load fails or if any export is missing. On failure the
		/// handle is freed and zeroed, so any delegates already assigned stay unused.
		/// </summary>
		public bool getdialoglib(byte[] name)
		{
			System.IntPtr FuncPtr;
			bool boAllOK = true;

			DialogLib = K32_LIB.LoadLibrary(name);
			if (DialogLib == System.IntPtr.Zero)
			{
				return false;
			}

			// Each block runs only while every earlier lookup succeeded, so the first missing
			// export skips all the rest.
			if(boAllOK)
			{
				FuncPtr = K32_LIB.GetProcAddress(DialogLib, "END_DIALOG_CAM");
				if (FuncPtr == System.IntPtr.Zero)
				{
					boAllOK = false;
				}
				else
				{
					end_dialog_cam = (end_dialog_cam_t)Marshal.GetDelegateForFunctionPointer(
							FuncPtr, typeof(end_dialog_cam_t));
				}

			}
			if(boAllOK)
			{
				FuncPtr = K32_LIB.GetProcAddress(DialogLib, "INIT_DIALOG_CAM_EXT");
				if (FuncPtr == System.IntPtr.Zero)
				{
					boAllOK = false;
				}
				else
				{
					init_dialog_cam_ext = (init_dialog_cam_ext_t)Marshal.GetDelegateForFunctionPointer(
							FuncPtr, typeof(init_dialog_cam_ext_t));
				}
			}
			if(boAllOK)
			{
				FuncPtr = K32_LIB.GetProcAddress(DialogLib, "OPEN_DIALOG_CAM");
				if (FuncPtr == System.IntPtr.Zero)
				{
					boAllOK = false;
				}
				else
				{
					open_dialog_cam = (open_dialog_cam_t)Marshal.GetDelegateForFunctionPointer(
							FuncPtr, typeof(open_dialog_cam_t));
				}
			}

			if(boAllOK)
			{
				FuncPtr = K32_LIB.GetProcAddress(DialogLib, "LOCK_DIALOG_CAM");
				if (FuncPtr == System.IntPtr.Zero)
				{
					boAllOK = false;
				}
				else
				{
					lock_dialog_cam = (lock_dialog_cam_t)Marshal.GetDelegateForFunctionPointer(
							FuncPtr, typeof(lock_dialog_cam_t));
				}
			}
			if(boAllOK)
			{
				FuncPtr = K32_LIB.GetProcAddress(DialogLib, "CLOSE_DIALOG_CAM");
				if (FuncPtr == System.IntPtr.Zero)
				{
					boAllOK = false;
				}
				else
				{
					close_dialog_cam = (close_dialog_cam_t)Marshal.GetDelegateForFunctionPointer(
							FuncPtr, typeof(close_dialog_cam_t));
				}
			}
			if(boAllOK)
			{
				FuncPtr = K32_LIB.GetProcAddress(DialogLib, "STATUS_DIALOG_CAM");
				if (FuncPtr == System.IntPtr.Zero)
				{
					boAllOK = false;
				}
				else
				{
					status_dialog_cam = (status_dialog_cam_t)Marshal.GetDelegateForFunctionPointer(
							FuncPtr, typeof(status_dialog_cam_t));
				}
			}
			if(boAllOK)
			{
				FuncPtr = K32_LIB.GetProcAddress(DialogLib, "SET_DIALOG_CAM");
				if (FuncPtr == System.IntPtr.Zero)
				{
					boAllOK = false;
				}
				else
				{
					set_dialog_cam = (set_dialog_cam_t)Marshal.GetDelegateForFunctionPointer(
							FuncPtr, typeof(set_dialog_cam_t));
				}
			}
			if(boAllOK)
			{
				FuncPtr = K32_LIB.GetProcAddress(DialogLib, "GET_DIALOG_SETTINGS");
				if (FuncPtr == System.IntPtr.Zero)
				{
					boAllOK = false;
				}
				else
				{
					get_dialog_cam = (get_dialog_cam_t)Marshal.GetDelegateForFunctionPointer(
							FuncPtr, typeof(get_dialog_cam_t));
				}
			}

			// Freeing here keeps the rule that a nonzero DialogLib means all eight delegates are
			// bound.
			if(!boAllOK)
			{
				K32_LIB.FreeLibrary(DialogLib);
				DialogLib = System.IntPtr.Zero;
			}
			return boAllOK;
		}

		/// <summary>
		/// Can be called more than once, because zeroing the handle makes a second call a no-op and
		/// turns the wrappers inert.
		/// </summary>
		public void freedialoglib()
		{
			if (DialogLib != System.IntPtr.Zero)
			{
				K32_LIB.FreeLibrary(DialogLib);
				DialogLib = System.IntPtr.Zero;
			}
		}


		private bool _disposed;
		/// <summary>
		/// Stays -1 until Init_Dialog succeeds. Every native call except the init call passes this
		/// value.
		/// </summary>
		private int act_board;

		public SENDIA_LIB()
		{
			DialogLib = System.IntPtr.Zero;
			_disposed = false;
			act_board = -1;
		}

		/// <summary>
		/// This passes true, so the finalizer also frees the library through freedialoglib.
		/// </summary>
		~SENDIA_LIB()
		{
			Dispose(true);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The library is freed only on the first call with disposing true. _disposed is set in
		/// every case, so every later wrapper call returns the error code.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					freedialoglib();
				}
			}
			_disposed = true;
		}

		// functions

		// End_Dialog *****************************************************************************
		public void End_Dialog()
		{
			if(!_disposed)
			{
				if(DialogLib != System.IntPtr.Zero)
				{
					// The native return value is discarded.
					end_dialog_cam(act_board);
				}
			}
		}

		// Init_Dialog  *****************************************************************************
		public uint Init_Dialog(int board)
		{
			if(!_disposed)
			{
				if(DialogLib != System.IntPtr.Zero)
				{
					// Example: Init_Dialog(2) returning 0 sets act_board to 2, and Open_Dialog
					// then opens the dialog for board 2. A nonzero result leaves the previous
					// board in place.
					UInt32 ret = init_dialog_cam_ext(board, System.IntPtr.Zero);
					if(ret == 0)
					{
						act_board = board;
					}
					return ret;
				}
			}
			// Returned when the object is disposed or the library is not loaded; the other
			// wrappers use the same value.
			return(0xA0004007);
		}


		// Open_Dialog  *****************************************************************************
		public uint Open_Dialog(System.IntPtr hmain, int m, String caption)
		{
			if(!_disposed)
			{
				if(DialogLib != System.IntPtr.Zero)
				{
					// The appended "\0" terminates the string for native code. Example: "Cam"
					// becomes the four bytes 0x43 0x61 0x6D 0x00. Characters outside ASCII are
					// encoded as '?'.
					byte[] barray = System.Text.Encoding.ASCII.GetBytes(caption + "\0");
					return open_dialog_cam(act_board, hmain, m, barray);
				}
			}
			return(0xA0004007);
		}

		// Close_Dialog  *****************************************************************************
		public uint Close_Dialog()
		{
			if(!_disposed)
			{
				if(DialogLib != System.IntPtr.Zero)
				{
					UInt32 ret = close_dialog_cam(act_board);
					// End_Dialog runs only after a successful close; act_board keeps its value
					// either way.
					if(ret == 0) 
					{
						End_Dialog();
					}
					return ret;
				}
			}
			return(0xA0004007);
		}


		// Lock_Dialog  *****************************************************************************
		public uint Lock_Dialog(int stat)
		{
			if(!_disposed)
			{
				if(DialogLib != System.IntPtr.Zero)
				{
					return lock_dialog_cam(act_board, stat);
				}
			}
			return(0xA0004007);
		}


		// Status_Dialog  *****************************************************************************
		public uint Status_Dialog(ref int hwnd, ref int stat)
		{
			if(!_disposed)
			{
				if(DialogLib != System.IntPtr.Zero)
				{
					// The native function writes its results into hwnd and stat through the ref
					// parameters.
					return status_dialog_cam(act_board, ref hwnd, ref stat);
				}
			}
			return(0xA0004007);
		}


		// Set_Dialog  *****************************************************************************
		public uint Set_Dialog(int mode, int trig, int roixmin, int roixmax, int roiymin,
			int roiymax, int hbin, int vbin, byte[]  timetab)
		{
			if(!_disposed)
			{
				if(DialogLib != System.IntPtr.Zero)
				{
					// timetab is passed without a length argument, unlike in Get_Dialog.
					return set_dialog_cam(act_board, mode, trig, roixmin,
					 roixmax, roiymin, roiymax, hbin, vbin, timetab);
				}
			}
			return(0xA0004007);
		}


		// Get_Dialog  *****************************************************************************
		public uint Get_Dialog(ref int mode, ref int trig, ref int roixmin, ref int roixmax, ref int roiymin,
			ref int roiymax, ref int hbin, ref int vbin, ref byte[] timetab, int len)
		{
			if(!_disposed)
			{
				if(DialogLib != System.IntPtr.Zero)
				{
					// The caller's array, not the ref, is passed with len beside it. Any data
					// comes back in that existing buffer, and the wrapper never replaces the
					// caller's reference.
					return get_dialog_cam(act_board, ref mode, ref trig, ref roixmin, ref roixmax, ref roiymin,
					 ref roiymax, ref hbin, ref vbin, timetab, len);
				}
			}
			return(0xA0004007);
		}

	}	// end of class SENDIA_LIB



}	// end of namespace LORVADOR
