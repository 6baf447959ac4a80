/*
 * Contact extends Person with ids, gender, phone, creation time, four status flags and a
 * collection of social contacts, each exposed as a data contract member so the inherited fields
 * serialize alongside them. CreatedIn has a private setter, so outside code can read it but not
 * assign it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GallaVia.RenviNix.Model{
	/// <summary>
	/// Represets all contact information
	/// </summary>
	[DataContract]
	public class Contact : Person{

		#region Attributes
		
		ulong id, person_id;
		GenderType gender;
		string phone;
		DateTime created_in;
		/// <summary>
		/// All four flags default to false until set, so a new contact starts unblocked, public,
		/// not deleted and hidden online.
		/// </summary>
		bool blocked, is_private, is_deleted, can_see_me_online;
		IEnumerable<SocialContact> social_contacts;
		
		#endregion

		#region Public Methods

		[DataMember]
		public ulong Id {
			get { return id; }
			set { id = value; }
		}

		[DataMember]
		public ulong PersonId {
			get { return person_id; }
			set { person_id = value; }
		}

		[DataMember]
		public GenderType Gender {
			get { return gender; }
			set { gender = value; }
		}

		[DataMember]
		public string Phone {
			get { return phone; }
			set { phone = value; }
		}

		[DataMember]
		public DateTime CreatedIn {
			get { return created_in; }
			private set { created_in = value; }
		}

		[DataMember]
		public bool Blocked {
			get { return blocked; }
			set { blocked = value; }
		}

		[DataMember]
		public bool Private {
			get { return is_private; }
			set { is_private = value; }
		}

		[DataMember]
		public bool Deleted {
			get { return is_deleted; }
			set { is_deleted = value; }
		}

		[DataMember]
		public bool CanSeeMeOnline {
			get { return can_see_me_online; }
			set { can_see_me_online = value; }
		}

		[DataMember]
		public IEnumerable<SocialContact> SocialContacts {
			get { return social_contacts; }
			set { social_contacts = value; }
		}

		#endregion

		#region Constructors

		public Contact()
		{

			// A new contact gets an empty list instead of null, though the public setter can still
			// replace it with null.
			SocialContacts = new List<SocialContact>();
		}

		#endregion
	}
}
