/*
 * Publishes a visualization of a check-in source through the app connector, caching the published
 * file so later calls reuse it, and deletes it on cleanup.
 */
using System;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Utilities;

namespace Autodesk.DataManagement.Addin.Workflow {
	class Visualization
	{
		private IFile _visualization;
		IAppConnector _appConnector;

		public Visualization(CheckInData source, IAppConnector appConnector) {
			this.SourceFile = source;

			this._appConnector = appConnector;
		}
		public CheckInData SourceFile { get; private set; }

		public IFile Publish() {
			// Publishes only on the first call; later calls return the cached file.
			if (this._visualization == null) {
				this._visualization = this._appConnector.PublishVisualization(SourceFile.Current);
          // A null publish result becomes an ApplicationException naming the source file.
          if (this._visualization == null) {
            throw new ApplicationException(string.Format(Resource.ErrCheckInVisualization, this.SourceFile.Current.FullPathName));
          }
			}

			return this._visualization;
		}

		public void Cleanup() {
			if (this._visualization != null) {
				// Delete errors are ignored.
				try {
					FileManager.Delete(this._visualization.FullPathName);
				} catch { }
			}
		}
	}
}
