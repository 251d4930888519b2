/*
 * Manages ProfileDefinition entries by name: check, get, update, rename and delete them.
 * WriteProfiles returns a bool result.
 */
using System.Collections.Generic;


namespace CALRIRIX.Business
{
	public interface IProfileManager
	{
		void RenameProfile(string oldName, string newName);
		List<ProfileDefinition> Profiles {get;}
		bool HasProfile(string profileName);
		ProfileDefinition GetProfile(string profileName);
		void UpdateProfile(ProfileDefinition profile);
		void DeleteProfile(string profileName);
		bool WriteProfiles();
	}
}
