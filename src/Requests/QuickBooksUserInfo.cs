namespace Infragistics
{
	public class QuickBooksUserInfo : CloudAccountUserInfo
	{
		public static readonly string UserIdProperty = "userid";

		public QuickBooksUserInfo(CPJSONObject json)
		: base(json.CloneJSON()) { }

		/// <summary>
		/// Fallback order is full name, then family name alone, then given name alone, then email.
		/// For example, "Ann" and "Lee" give "Ann Lee", and an empty given name with "Lee" gives
		/// "Lee".
		/// </summary>
		public override string GetDisplayName()
		{
			//combine first and last name
			string first = GetFirstName();
			string last = base.ResolveStringForKey("familyName");

			//if first and last are empty use email
			if (CPStringUtility.IsNullOrEmpty(first))
				if (CPStringUtility.IsNullOrEmpty(last))
					return GetEmail();
				else
					return last;

			//if last is empty use the first
			if (CPStringUtility.IsNullOrEmpty(last))
				return first;

			//else concatenate
			return first + " " + last;
		}

		public override string GetFirstName()
		{
			return ResolveStringForKey("givenName");
		}

		public override string GetUserId()
		{
			return ResolveStringForKey(UserIdProperty);
		}

		public override string GetEmail()
		{
			return ResolveStringForKey("email");
		}

		public string GetRealmId()
		{
			return ResolveStringForKey(QuickBooksRequests.RealmIdProperty);
		}
	}
}
