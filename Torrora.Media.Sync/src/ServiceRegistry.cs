/*
 * Holds sync services in the order they were registered, allows them to be enumerated, and looks
 * them up by type. Disposal hands the disposing and clearing of every service to a thread-pool
 * task.
 */
namespace Torrora.Media.Sync
{
	#region Usings

	using System.Collections;
	using System.Collections.Generic;

	using Torrora.Common.Utilities;
	using CalneVio.Services.Tasks;
	using CalneVio.Services.Tasks.Exceptions;

	#endregion


	internal class ServiceRegistry : DisposableBase, IEnumerable<ISyncService>
	{
		readonly IList<ISyncService> _services;


		public ServiceRegistry()
		{
			_services = new List<ISyncService>();
		}


		#region IEnumerable Members

		public IEnumerator<ISyncService> GetEnumerator()
		{
			return _services.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Duplicates are not checked, so the same service can be registered twice.
		/// </summary>
		public void RegisterService(ISyncService syncService)
		{
			_services.Add(syncService);
		}

        /// <summary>
        /// Returns the first registered service that is a T, so registration order decides between
        /// matches. Throws ServiceNotFoundException when none matches.
        /// </summary>
        internal T GetService<T>() where T : class, ISyncService
        {
            foreach (ISyncService service in _services)
            {
                if (service is T)
                {
                    return service as T;
                }
            }

            throw new ServiceNotFoundException();
        }

		/// <summary>
		/// The services are disposed on the thread pool, so this method and base.Dispose return
		/// before that work finishes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Task shutDownTask = new Task("Sevice_Cleanup");

				shutDownTask.AddOperation(new Operation(
					() =>
						{
							foreach (ISyncService service in _services)
							{
								service.Dispose();
							}

							_services.Clear();
						}));

				shutDownTask.RunOnThreadPool();
			}

			base.Dispose(disposing);
		}
	}
}
