/*
 * Relays button clicks, with this button's LevelName, to LevelUI's solo and mute handling.
 */
using UnityEngine;

public class LevelUIButton:MonoBehaviour
{
		public string LevelName;
		public LevelUI UI;

		public void SoloLevel ()
		{
				UI.SoloLevel (LevelName);
		}

		public void MuteLevel ()
		{
				UI.MuteLevel (LevelName);

		}
}
