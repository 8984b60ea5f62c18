/*
 * Holds a pointer to an unmanaged BesAction and releases its managed side through the standard
 * Dispose pattern.
 */
using System;


namespace CalneVio.CertSync
{

	public unsafe partial class IBesAction: IDisposable
	{
		private unsafe BesAction* _besAction;

		/// <summary>
		/// Both branches leave the field equal to the argument, null included.
		/// </summary>
		public unsafe IBesAction (BesAction* syncAction)
        {
            if (syncAction != null)
            {
                _besAction = syncAction;
            }
            else
            {
                _besAction = null;
            }
        }


		
		#region Original C++ Class Destructor, called by Dispose method
		/// <summary>
		/// Dispose() passes true, so the teardown helper runs only on explicit disposal.
		/// </summary>
		protected virtual void Dispose (bool Disposing)
		{
			if (Disposing){
				IBesAction_DtorVoid();
			}
       }
		#endregion
		
		#region IDisposable implementation
		/// <summary>
  		/// Explicitly dispose of the object by calling the Dispose method before garbage collection
		/// </summary>
        public void Dispose ()
    	{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
