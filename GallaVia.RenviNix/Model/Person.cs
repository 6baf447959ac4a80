/*
 * Person holds name, email, image URL and cell number, and serves as the base class of Contact.
 * Its members are marked for data contract serialization, and the class is also Serializable.
 */
using System;
using System.Runtime.Serialization;

namespace GallaVia.RenviNix.Model{
	/// <summary>
	/// Represents a person entity
	/// </summary>
	[Serializable]
	[DataContract]
	public class Person{

		#region Attributes

		/// <summary>
		/// All four strings start as null, and the setters accept any value without checks.
		/// </summary>
		string name, email, image_url, cell_number;

		#endregion

		#region Public Methods

		[DataMember]
		public string Name {
			get { return name; }
			set { name = value; }
		}

		[DataMember]
		public string Email {
			get { return email; }
			set { email = value; }
		}

		[DataMember]
		public string ImageUrl {
			get { return image_url; }
			set { image_url = value; }
		}

		[DataMember]
		public string CellNumber {
			get { return cell_number; }
			set { cell_number = value; }
		}

		#endregion

		#region Constructors

		public Person(){
		}

		#endregion
	}
}
