/*
 * Base for helpers that build sync commands; it holds the transform broker and file transformer
 * they share and disposes the transformer. IsSameQualityOnDestination compares an item already on
 * the destination with the quality that the user's optimization setting asks for.
 */
using System;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Source;
using Torrora.Media.Transport;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
	internal abstract class CommandGeneratorHelper : DisposableBase
	{
		internal CommandGeneratorHelper(ITransformBroker transformBroker, IFileTransformer transformer)
		{
			TransformBroker = transformBroker;
			FileTransformer = transformer;
		}

		public ITransformBroker TransformBroker { get; private set; }

		public IFileTransformer FileTransformer { get; private set; }

		/// <summary>
		/// With optimization on, a compressed copy or one needing no transform matches, and
		/// anything else gives false. With optimization off, only an uncompressed copy matches.
		/// </summary>
		public bool IsSameQualityOnDestination(ISyncedItem syncInfo, TransformRequired transformRequired)
		{
			if (TransformBroker.UserWantsOptimization())
			{
				// The user wants to make more space by optimizing the media sync'ed.
				if (syncInfo.IsCompressed()) return true;

				if (transformRequired == TransformRequired.No) return true;
			}
			else
			{
				// The user wants to maintain normal quality.
				return !syncInfo.IsCompressed();
			}
			return false;
		}

		protected override void Dispose(bool isDisposing)
		{
			// Only the transformer is disposed, and only if it implements IDisposable; the broker
			// is not disposed here.
			if (isDisposing && FileTransformer != null && FileTransformer is IDisposable)
			{
				(FileTransformer as IDisposable).Dispose();
			}
			base.Dispose(isDisposing);
		}
	}
}
