using UnityEngine;

/// <summary>
/// A data provider on a pipe element: Amount follows the shared property Property, and the pipe
/// adds it to every section between this element and the base. A removed link counts 0.
/// </summary>
public class SuperpipeLink : MonoBehaviour, ISharedPropertyUser {

	public string Property = string.Empty;
	public float Amount;

	bool m_Active = true;
	SharedProperty Prop;

	public bool Active {
		get { return m_Active; }
		set { if (value) CreateLink(); else Remove(); }
	}

	/// <summary>
	/// The pipe that drew this element (it adds a SuperpipeElement to each element it draws).
	/// </summary>
	Superpipe Pipe {
		get {
			SuperpipeElement E = GetComponent<SuperpipeElement>();
			return E == null ? null : E.Pipe;
		}
	}

	public PipeElement Element {
		get { return Pipe == null ? null : FindElement(Pipe.BaseElement); }
	}

	PipeElement FindElement(PipeElement E) {
		if (E.Element == gameObject) return E;
		if (E.Children == null) return null;
		foreach (PipeElement C in E.Children) {
			PipeElement Found = FindElement(C);
			if (Found != null) return Found;
		}
		return null;
	}

	void Start () {
		Bind();
	}

	void Update () {
		if (Prop == null) Bind();
	}

	void Bind () {
		Prop = InteractionSystem.Depend(gameObject, this, Property);
		if (Prop != null) PropertyUpdated();
	}

	public void PropertyUpdated () {
		Amount = (m_Active && Prop != null) ? Prop.GetNumeric(true) : 0;
		if (Pipe != null) Pipe.ValueUpdateNeeded = true;
	}

	public void CreateLink () {
		m_Active = true;
		PropertyUpdated();
	}

	public void Remove () {
		m_Active = false;
		PropertyUpdated();
	}
}
