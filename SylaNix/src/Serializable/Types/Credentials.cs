using System;

namespace SylaNix.Serializable.Types
{
	/// <summary>
	/// All three properties are public and settable, and all are included when serialized.
	/// </summary>
	[Serializable]
	// A data transfer object (DTO) is an object that is used to encapsulate data,
	// and send it from one subsystem of an application to another.
	// Could also be called a DataModel
	public class Credentials
	{
		public string Host { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
	}
}
