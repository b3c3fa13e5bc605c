// Stand-in for TextMesh Pro's UI text: a component that holds the text the scripts set.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text = "";
    }
}
