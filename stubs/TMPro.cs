// Stand-in for TextMeshPro (TMPro): a label component that holds its text. Not TextMeshPro's code.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; }
    }
}
