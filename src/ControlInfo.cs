using System;

/// <summary>
/// One entry of the control help list that IntroDisplay holds in the inspector.
/// </summary>
[Serializable]
public class ControlInfo
{
}
