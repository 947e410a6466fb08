/*
 * On click, acts on URL according to its first character. '#' runs the rest as an interaction on
 * Origin, and '%' runs it as a script wrapped in script tags, logging any error as a warning. '+'
 * parses the rest as an ID and focuses the object found for it. Other text opens in the browser,
 * signed by the server first when UseSSO is set. An empty URL does nothing.
 */
using UnityEngine;

using System;

public class URLButton : MonoBehaviour {

	public string URL;

	public GameObject Origin;

	public bool UseSSO = false;

	public void OpenURL()
	{
		if (URL != string.Empty)
		{
			if(URL[0] == '#')
			{
				if (Origin != null)
				{
					Interactor In = new Interactor(Origin);
					string Action = URL.Substring(1);
					In.Interact(Action);
					return;
				}
			}
			else if(URL[0] == '%')
			{
				string Script = "<script>"+URL.Substring(1)+"</script>";
				try
				{
					Debug.Log("Running Script: "+Script);
					ScriptSystem.RunScript(Script);
				}
				catch
				{
					Debug.LogWarning("Error Running Script");
				}
				return;
			}
			else if(URL[0] == '+')
			{
				SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
				SearchIndex.SearchResult[] Results = SI.SearchForID(Int32.Parse(URL.Substring(1)));
				if(Results != null)
				{
					if(Results.Length > 0)
					{
						foreach(SearchIndex.SearchResult SR in Results)
						{
							FocusOn FO = null;

							Transform PNT = Results[0].GO.transform;
							// Walks from the first result up through its parents to the nearest
							// FocusOn; if there is none, it falls back to a standalone "auto"
							// perspective on that result.
							while(PNT != null)
							{
								if(FO != null)
									break;

								FO = PNT.gameObject.GetComponent<FocusOn>();
								PNT = PNT.parent;
							}

							if(FO == null)
							{
								scriptperspective.Standalone(Results[0].GO, "auto");
								return;
							}

							Interactor I = new Interactor();
							FO.Interact(I);
						}
					}
				}
				return;
			}
			string Final = URL;
			if (UseSSO)
			{
				ARDIServer ARDIServer = DataCore.GetCore().GetComponent<ARDIServer>();
				Final = ARDIServer.Sign(URL);
			}
			Application.OpenURL(Final);
		}
	}
}
