using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One sheet of text for one language: keys[i] reads as texts[i].
/// </summary>
public class LanguageSheet : ScriptableObject
{
    public List<string> keys = new List<string>();
    public List<string> texts = new List<string>();
}
