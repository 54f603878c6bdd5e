/*
 * Temporarily switches the current thread's culture and UI culture to a given culture and puts the
 * previous pair back on Dispose, so it belongs in a using block. A null culture leaves the thread
 * untouched.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Rentara.Domain
{
	/// <summary>
	/// Summary description for NBCultureHelper.
	/// </summary>
	public class NBCultureHelper : IDisposable
	{
		private readonly CultureInfo _currentCulture;
		private readonly CultureInfo _currentUICulture;
		private readonly bool		 _isActive = false;
		
		public NBCultureHelper(CultureInfo culture) {
			if (culture != null) {
				_currentCulture = Thread.CurrentThread.CurrentCulture;
				_currentUICulture = Thread.CurrentThread.CurrentUICulture;
				// Set before the assignments so Dispose still restores the saved pair if one of
				// them throws partway.
				_isActive = true;
				try 
				{ 
					Thread.CurrentThread.CurrentCulture = culture;
					Thread.CurrentThread.CurrentUICulture = culture;
				} 
				catch {}
			}
		}

		/// <summary>
		/// Acts on Thread.CurrentThread, so it must run on the same thread as the constructor;
		/// errors are swallowed.
		/// </summary>
		public void Dispose() {
			if (_isActive) {
				try 
				{ 			
					Thread.CurrentThread.CurrentCulture = _currentCulture;
					Thread.CurrentThread.CurrentUICulture = _currentUICulture;
				} 
				catch {}
			}
		}
	}
}
