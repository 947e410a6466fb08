/*
 * Clones a sub menu prefab under an info parent object, resets its local position, rotation and
 * scale, then activates it, logging each attempt.
 */
using System;
using UnityEngine;

public class OpenSubMenu:MonoBehaviour
{
		public GameObject SubMenuPrefab;
		public GameObject InfoParent;
		public void OpenMenu ()
		{
				UnityEngine.Debug.Log("Attempting To Open Sub Menu!");
				GameObject NewSub = UnityEngine.Object.Instantiate(SubMenuPrefab);
				NewSub.transform.SetParent(InfoParent.transform);
				NewSub.transform.localPosition = Vector3.zero;
				NewSub.transform.localRotation = Quaternion.identity;
				NewSub.transform.localScale = new Vector3(1f, 1f, 1f);
				NewSub.SetActive(true);
		}
}
