/*
 * Base for native wrappers. Dispose runs the subclass cleanup at most once and stops finalization,
 * and NeedsDisposing set to false skips the cleanup in both paths.
 */
using System;
using FluidSynth;

namespace FluidSynth
{
	// Generalized class host shared disposing pattern
	public abstract class DisposableClass : IDisposable
	{
		bool disposed = false;
		internal bool NeedsDisposing = true;

		~DisposableClass()
		{
			if (NeedsDisposing)
				Dispose(false);
		}

		public void Dispose()
		{
			if (!disposed) {
				disposed = true;
				try {
					if (NeedsDisposing)
						Dispose(true);
				} finally {
					GC.SuppressFinalize(this);
				}
			}
		}

		protected void CheckDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().FullName);
		}

		protected abstract void Dispose(bool disposeManaged);
	}
}
