/*
 * Exposes an SDK user's fields and a display name built from the first and last names.
 */
using CPPCli;

using SylaNix.Extensions;

namespace SylaNix.Services.VxSdk.Types
{
	public class VxUser
	{
		private readonly User _user;

		public string Id => _user.Id;
		public string FirstName => _user.FirstName;
		public string LastName => _user.LastName;
		public string Name => _user.Name;
		public string Email => _user.Email;

		public VxUser(User user)
		{
			_user = user;
		}

		public string FullName
		{
			get
			{
				string fullName = FirstName + " " + LastName;
				// When the joined first and last names fail the IsValid check, Name is returned
				// instead.
				fullName = fullName.IsValid() ? fullName : Name;
				return fullName;
			}
		}
	}
}
