/*
 * Holds per-axis lock flags under a given name and saves or loads them through PlayerPrefs. Each
 * key joins the name, " lock " and the field name. Values are stored as 1 or 0, and missing keys
 * read as false.
 */
using UnityEngine;


namespace SpaceNavigatorDriver
{
	[System.Serializable]
	public class Locks
	{
		public Locks(string name) 
		{ 
			_name = name;
		}

		public bool X, Y, Z, All;

        [SerializeField]
        private string _name;

        public void Write()
		{
			var name = _name + " lock ";
			PlayerPrefs.SetInt (name + "X", X ? 1 : 0);
			PlayerPrefs.SetInt (name + "Y", Y ? 1 : 0);
			PlayerPrefs.SetInt (name + "Z", Z ? 1 : 0);
			PlayerPrefs.SetInt (name + "All", All ? 1 : 0);
		}

		public void Read()
		{
			var name = _name + " lock ";
			X = PlayerPrefs.GetInt (name + "X", 0) == 1;
			Y = PlayerPrefs.GetInt (name + "Y", 0) == 1;
			Z = PlayerPrefs.GetInt (name + "Z", 0) == 1;
			All = PlayerPrefs.GetInt (name + "All", 0) == 1;
		}
	}
}
