/*
 * Sets the builder's AroundAsset to this button's ID, then closes and hides the asset browser.
 */
using UnityEngine;

public class UIAssetButton : MonoBehaviour {

	public int ARDIID;

	public OptimisedEnvBuild Builder;
	public AssetBrowser Brw;

	public void SelectAsset()
	{
		Builder.AroundAsset = ARDIID;
		Brw.CloseBrowser();
		Brw.gameObject.SetActive(false);
	}
}
