/*
 * Builds one import path for each of four media kinds (pictures, videos, music, docs) from the
 * same pin, friendly name and Unity container, and republishes each path's ImportPathChanged
 * through one event of its own. The constructor creates all four paths and only then subscribes,
 * because subscribing dereferences each property. A change raised by any path reaches
 * OnImportPathChanged, which forwards it with the original sender. Disposal detaches the handlers
 * first and then disposes the four paths.
 */
#region

using System;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

#endregion

namespace Torrora.Media.Import
{
    public class ImportPaths : DisposableBase
    {
        /// <summary>
        /// Backing delegate for ImportPathChanged; the explicit add and remove accessors store
        /// subscriptions here so that OnImportPathChanged can raise it.
        /// </summary>
        private event EventHandler<ImportPathChangedEventArgs> _ImportPathChanged;

        public event EventHandler<ImportPathChangedEventArgs> ImportPathChanged
        {
            add { _ImportPathChanged += value; }
            remove { _ImportPathChanged -= value; }
        }


        public IImportPath PictureImportPath { get; private set; }

        public IImportPath VideoImportPath { get; private set; }

        public IImportPath MusicImportPath { get; private set; }

        public IImportPath DocsImportPath { get; private set; }

        public ImportPaths(uint pin, string friendlyName, IUnityContainer container)
        {
            PictureImportPath = new PictureImportPath(pin, friendlyName, container);
            VideoImportPath = new VideoImportPath(pin, friendlyName, container);
            MusicImportPath = new MusicImportPath(pin, friendlyName, container);
            DocsImportPath = new DocsImportPath(pin, friendlyName, container);
            // Must stay after all four assignments, since SubscribeToEvents reads each property
            // and would fail on a null one.
            SubscribeToEvents();
        }

        private void OnImportPathChanged(object sender, ImportPathChangedEventArgs e)
        {
            // Passes on the sender it received, the path that changed, rather than this object, so
            // listeners can tell which of the four kinds changed.
            Eventer.Raise(sender, _ImportPathChanged, e);
        }

        protected void SubscribeToEvents()
        {
            PictureImportPath.ImportPathChanged += OnImportPathChanged;
            VideoImportPath.ImportPathChanged += OnImportPathChanged;
            MusicImportPath.ImportPathChanged += OnImportPathChanged;
            DocsImportPath.ImportPathChanged += OnImportPathChanged;
        }

        protected void UnsubscribeFromEvents()
        {
            PictureImportPath.ImportPathChanged -= OnImportPathChanged;
            VideoImportPath.ImportPathChanged -= OnImportPathChanged;
            MusicImportPath.ImportPathChanged -= OnImportPathChanged;
            DocsImportPath.ImportPathChanged -= OnImportPathChanged;
        }

        /// <summary>
        /// With disposing false only the base class runs; the paths are neither unsubscribed nor
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // remove event handler subscriptions
                UnsubscribeFromEvents();

                // dispose of disposable resources
                PictureImportPath.Dispose();
                VideoImportPath.Dispose();
                MusicImportPath.Dispose();
                DocsImportPath.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
