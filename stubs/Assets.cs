// Stand-in for Unity's assets (TextAsset, Sprite, AudioClip): named placeholders the player makes
// with the stand-in's own constructors; a TextAsset holds its text. Not Unity's code; written from
// the game's calls.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) => this.text = text ?? "";
        public override string ToString() => text;
    }

    public class Sprite : Object
    {
        public Sprite(string name) => this.name = name;
    }

    public class AudioClip : Object
    {
        public float length { get; }
        public AudioClip(string name, float length = 1f)
        {
            this.name = name;
            this.length = length;
        }
    }
}
