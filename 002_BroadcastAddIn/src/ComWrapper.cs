using System;
using System.Runtime.InteropServices;

namespace Broadcast.AddIn
{
	/// <summary>
	/// Implements IDisposable for COM components (using generics) and Windows handles.
	/// Use this class as base class for your own classes that encapsulate COM components like Excel.
	/// </summary>
	/// <typeparam name="T">The type def. This is mostly COM type.</typeparam>
	/// <example>
	/// class MyClass : ComWrapper&lt;Application&gt; { ... }
	/// </example>
	public class ComWrapper<T> : IDisposable
	{
		private T _component;
		public T Component
		{
			get { return _component; }
			set { _component = value; }
		}

		private IntPtr _handle = IntPtr.Zero;

		/// <summary>
		/// Default constructor
		/// </summary>
		public ComWrapper()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="component">The COM component to be managed for releasing.</param>
		public ComWrapper(T component)
		{
			_component = component;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~ComWrapper()
		{
			Dispose(false);
		}

		/// <summary>
		/// Implementation of IDisposable interface
		/// </summary>
		public virtual void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this); //remove this object from finalizer control
		}

		private bool _disposed = false;///<summary>Indicates wether the object has been properly disposed.</summary>

		/// <summary>
		/// Dispose method invoked by destructor and Dispose.
		/// </summary>
		/// <param name="disposing">If false, only free unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Runs on both the Dispose and the finalizer path, since `disposing` is never checked.
			// The COM object is released even from the finalizer thread. The flag makes a second
			// call do nothing.
			if (!_disposed)
			{
				// The COM reference is released before the owning process is asked to close.
				ReleaseComObject();
				ReleaseHandle();
				_disposed = true;
			}
		}

		/// <summary>
		/// Set the window handle
		/// </summary>
		/// <param name="hwnd">The window handle</param>
		public virtual void SetHandle(int hwnd)
		{
			_handle = new IntPtr(hwnd);
		}

		/// <summary>
		/// Set the window handle
		/// </summary>
		/// <param name="handle">The window handle</param>
		public virtual void SetHandle(IntPtr handle)
		{
			_handle = handle;
		}

		/// <summary>
		/// Release the window handle by closing the process that has created the respective window.
		/// </summary>
		protected virtual bool ReleaseHandle()
		{
			bool result = true;
			if (_handle != IntPtr.Zero)
			{
				int excel_pid = 0;//the process id of the window to be closed
				object excel_process = null;//the associated process
				try
				{
					// The thread id returned here is ignored; only the process id written to the
					// out parameter is used.
					NativeMethods.GetWindowThreadProcessId(_handle, out excel_pid);//get process id of window
					excel_process = System.Diagnostics.Process.GetProcessById(excel_pid);//get process by its pid
					// This only posts a close request to the main window. It does not wait for the
					// process to exit, and it does not kill it, so a save prompt can keep it
					// alive.
					if (excel_process is System.Diagnostics.Process) (excel_process as System.Diagnostics.Process).CloseMainWindow();//close excel
				}
				catch { result = false; }

				// Cleared even after a failure, so a later call never retries the same handle.
				this._handle = IntPtr.Zero;

			}
			return result;
		}

		/// <summary>
		/// Dispose the COM object inside Component generically
		/// </summary>
		protected virtual void ReleaseComObject()
		{
			if (this._component != null)
			{
				if (Marshal.IsComObject(this._component))
				{
					// The return value is not checked. If other runtime callable wrapper
					// references remain, the COM object stays alive.
					Marshal.ReleaseComObject(this._component);

					// Only a COM object is cleared. A non-COM value stays in Component after
					// disposal.
					this._component = default(T);
				}
			}
		}
	}//ComWrapper

	/// <summary>
	/// Class Com is identical to ComWrapper class.
	/// Use this class as base class for your own classes that encapsulate COM components like Excel.
	/// </summary>
	/// <typeparam name="T">The type def. This is mostly COM type.</typeparam>
	/// <example>
	/// class MyClass : Com&lt;Application&gt; { ... }
	/// </example>
	public class Com<T> : ComWrapper<T>
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public Com()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="component">The COM component to be managed for releasing.</param>
		public Com(T component)
			:
			base(component)
		{
		}
	}
}
