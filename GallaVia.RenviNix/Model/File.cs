/*
 * Holds a file's URL and thumbnail as plain strings, without the data contract attributes its
 * sibling models use.
 */
namespace GallaVia.RenviNix.Model{
	public class File {

		#region Attributes

		string url;
		string thumb;
		
		#endregion

		#region Constructors

		public File() {
		}

		#endregion

		#region Public Methods

		public string Url {
			get { return url; }
			set { url = value; }
		}

		public string Thumb {
			get { return thumb; }
			set { thumb = value; }
		}

		#endregion

	}
}
