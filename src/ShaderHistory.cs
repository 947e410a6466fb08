/*
 * Keeps a per-part stack of shader overrides, so overrides tagged by key can be removed in any
 * order. AssignShader and UnassignShader collect parts with FindParts and push or remove entries;
 * the top entry is what the renderer shows. The first push records the part's own shaders as a
 * base entry, which is dropped once every override is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShaderHistory : MonoBehaviour {
	private class ShaderHistoryItem {
		public int Key;
		public Shader[] Shaders;
	}
		
	private List<ShaderHistoryItem> Shaders = new List<ShaderHistoryItem>();
	
	/// <summary>
	/// A part that lacks a ShaderHistory gets one, so a later UnassignShader can find it.
	/// </summary>
	public static GameObject[] AssignShader(GameObject G,Shader S,int Key) {
		GameObject[] Targets = FindParts(G);
		foreach (GameObject g in Targets) {
			ShaderHistory ThisHist = g.GetComponent<ShaderHistory>();
			if (ThisHist == null) {
				ThisHist = g.AddComponent<ShaderHistory>();
			}
			ThisHist.ApplyShader(S,Key);
		}
		
		return Targets;
	}
	
	/// <summary>
	/// Breadth-first walk that always includes G. A child, with its subtree, is skipped when it has
	/// an Identity whose ARDIID is not -99.
	/// </summary>
	public static GameObject[] FindParts(GameObject G) {
		List<GameObject> Queue = new List<GameObject>();
		List<GameObject> Result = new List<GameObject>();
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		
		Queue.Add(G);
		while (Queue.Count > 0) {
			GameObject Part = Queue[0];
			Result.Add(Part);
			
			//Add all children to the queue
			int numKids = Part.transform.childCount;
			for (int i=0;i<numKids;i++) {
				GameObject Kid = Part.transform.GetChild(i).gameObject;
				Identity KidIdent = Kid.GetComponent<Identity>();
				if (KidIdent == null || KidIdent.ARDIID == -99) {
					Queue.Add(Kid);
				}
			}
			Queue.RemoveAt(0);
		}
		
		return Result.ToArray();
	}
	
	public static GameObject[] UnassignShader(GameObject G,int Key) {
		GameObject[] Targets = FindParts(G);
		foreach (GameObject g in Targets) {
			ShaderHistory ThisHist = g.GetComponent<ShaderHistory>();
			if (ThisHist != null) {
				ThisHist.RemoveItem(Key);
			}
		}
		return Targets;
	}
	
	/// <summary>
	/// On first use it snapshots the original shaders as key 0 before pushing S. A part without a
	/// MeshRenderer (e.g. a camera point) is left alone.
	/// </summary>
	public void ApplyShader(Shader S,int Key) {
		MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
		if (MR == null) return;
		
		if (Shaders.Count == 0) {
			Shader[] Orig = new Shader[MR.materials.Length];
			for (int i=0;i<MR.materials.Length;i++) {
				Orig[i] = MR.materials[i].shader;
			}
			
			ShaderHistoryItem Item = new ShaderHistoryItem();
			Item.Key = 0;
			Item.Shaders = Orig;
			Shaders.Add(Item);
		}
		
		// Every material slot gets S, so the entry matches the renderer's material count.
		Shader[] Input = new Shader[MR.materials.Length];
		for (int i=0;i<MR.materials.Length;i++) {
			Input[i] = S;
		}
		
		ShaderHistoryItem NewItem = new ShaderHistoryItem();
		NewItem.Key = Key;
		NewItem.Shaders = Input;
		Shaders.Add(NewItem);
		
		ReapplyShader();
	}
	
	public void RemoveItem(int Key) {
		for (int i=0;i<Shaders.Count;i++) {
			// The key may sit anywhere in the stack; removing a lower entry leaves the shown
			// shaders unchanged, because the top entry is what gets reapplied.
			if (Shaders[i].Key == Key) {
				Shaders.RemoveAt(i);
				ReapplyShader();
				
				// Only the base entry remains and has just been reapplied, so clearing it lets the
				// next ApplyShader take a fresh snapshot.
				if (Shaders.Count == 1) {
					//Remove the original shader
					Shaders.Clear();
				}
				
				break;
			}
		}
	}
	
	public void ReapplyShader() {
		MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
		// Only the last entry is shown; earlier ones wait until those above them are removed.
		ShaderHistoryItem SHI = Shaders[Shaders.Count-1];
		
		for (int i=0;i<MR.materials.Length;i++) {
			MR.materials[i].shader = SHI.Shaders[i];
		}
	}
}
