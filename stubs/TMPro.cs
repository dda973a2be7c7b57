// Stand-in for TextMeshPro (TMPro): an input field's text, and a dropdown's entries and selection.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_InputField : Component
    {
        public string text;
    }

    public class TMP_Dropdown : Component
    {
        public int value;
        public List<string> options = new List<string>();

        public void ClearOptions() => options.Clear();

        public void AddOptions(List<string> options) => this.options.AddRange(options);
    }
}
