/*
 * Opening the panel remembers the builder's current asset, then fetches the signed asset list,
 * clears every row but the hidden template and clones one row per asset element, handing each row
 * its id, the builder and this browser. Closing compares the builder's asset with the remembered
 * one and rebuilds only on a change to a listed asset.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel listing the site's assets (from /api/getvedetail), one AssetButton copy per asset, 46
/// units apart; choosing one makes it the asset the environment is built around, and rebuilds the
/// environment when it has been built already.
/// </summary>
public class AssetBrowser : UITransition
{
	public OptimisedEnvBuild Builder;
	public GameObject AssetList;
	public GameObject AssetButton;

	/// <summary>
	/// The builder's asset when the panel opened; CloseBrowser compares against it, so closing
	/// without a change rebuilds nothing.
	/// </summary>
	int Around;
	Dictionary<int, string> Names = new Dictionary<int, string>();

	void Start()
	{
		AssetButton.SetActive(false);
	}

	IEnumerator RefreshList()
	{
		Around = Builder.AroundAsset;
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/getvedetail"));
		yield return www;
		// On a failed request the previous rows and names stay as they were.
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogWarning("Asset List Unavailable: " + www.error);
			yield break;
		}
		XmlDocument Doc = new XmlDocument();
		Doc.LoadXml(www.text);
		for (int i = AssetList.transform.childCount - 1; i >= 0; i--)
		{
			GameObject Child = AssetList.transform.GetChild(i).gameObject;
			if (Child != AssetButton)
				Destroy(Child);
		}
		Names.Clear();
		float Cnt = 0;
		foreach (XmlElement A in Doc.GetElementsByTagName("asset"))
		{
			int ID = int.Parse(A.GetAttribute("id"));
			Names[ID] = A.GetAttribute("name");
			GameObject B = Instantiate(AssetButton);
			B.transform.SetParent(AssetList.transform, false);
			// Rows stack downwards from the template's spot: the third asset (Cnt 2) sits 92 units
			// below it.
			B.transform.localPosition += new Vector3(0, -Cnt * 46, 0);
			B.GetComponentInChildren<Text>(true).text = Names[ID];
			UIAssetButton UB = B.GetComponent<UIAssetButton>();
			UB.ARDIID = ID;
			UB.Builder = Builder;
			UB.Brw = this;
			B.SetActive(true);
			Cnt++;
		}
		// The list's height fits its rows, so five assets give 230 units of scroll content.
		AssetList.GetComponent<RectTransform>().sizeDelta = new Vector2(0, Cnt * 46);
	}

	protected override void UIIn()
	{
		StartCoroutine(RefreshList());
		base.UIIn();
	}

	public void CloseBrowser()
	{
		CloseUI();
		// Only an id from the last fetched list can be rebuilt around, since ReloadAround is also
		// given its name.
		if (!Builder.IsLoading && Builder.AroundAsset != Around && Names.ContainsKey(Builder.AroundAsset))
			Builder.ReloadAround(Builder.AroundAsset.ToString(), Names[Builder.AroundAsset]);
	}
}
