namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.Pictures
{
	using Torrora.Media.Sync.SyncProviders;
	using Torrora.Media.CommandRunner;
	using Torrora.Media.Format;

	/// <summary>
	/// To encapsulate the logic to create a Picture Import.
	/// </summary>
	internal class PictureImportProxyFactory : IProxyFactory
	{
		/// <summary>
		/// Creates the import proxy for pictures.
		/// </summary>
		/// <param name="controller">The Sync Controller.</param>
		/// <param name="sourceProvider">The source provider.</param>
		/// <param name="destionationProvider">Destination information.</param>
		/// <param name="eventManager">The event manager.</param>
		/// <returns>Sync Controller Proxy.</returns>
		public SyncControllerProxy CreateProxy(SyncController controller, ISyncSourceProvider sourceProvider, ISyncDestinationProvider destionationProvider, Torrora.Media.CommandRunner.SyncEvents.SyncEventManager eventManager)
		{
			// Imports use a null transform broker and no transformer, so no image optimization is
			// applied to imported pictures.
			return new FsdsImportProxy(controller, sourceProvider, destionationProvider, new PictureComparer(), new PictureCommandGeneratorHelper(new NullTransformBroker(), null), new ProgressDataEventManager(3, 0, eventManager), MediaSource.PictureImport);
		}
	}
}
