// Stand-in for the VSGIF recorder plugin (AppAdvisory.VSGIF), written from how the game calls it.
// It captures no frames: Record and Pause do nothing; ClearFrames and FlushMemory empty the frame
// list; Save writes a blank placeholder GIF into appDataPath (a folder in the player's folder,
// created on first use); ShareGIF prints the share text and calls its callback.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AppAdvisory.VSGIF
{
    public enum ShareType { Native }

    [System.Serializable]
    public class GifSettings
    {
        public int width = 360;
        public float framePerSecond = 15f;
    }

    public class GIFElement : MonoBehaviour
    {
        public delegate void loadGifFinishDel();

        // A 1x1 blank GIF89a image.
        private static readonly byte[] BlankGif =
        {
            0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0x01, 0x00, 0x01, 0x00, 0x80, 0x00, 0x00, 0xff, 0xff, 0xff,
            0x00, 0x00, 0x00, 0x21, 0xf9, 0x04, 0x01, 0x00, 0x00, 0x00, 0x00, 0x2c, 0x00, 0x00, 0x00, 0x00,
            0x01, 0x00, 0x01, 0x00, 0x00, 0x02, 0x02, 0x44, 0x01, 0x00, 0x3b
        };

        public GifSettings gifSettings = new GifSettings();
        public int m_Height = 640;
        public List<Texture2D> m_listText = new List<Texture2D>();

        public static string appDataPath
        {
            get
            {
                string path = Path.Combine(EngineHost.PlayerFolder, "gif");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public void Record() { }

        public void Pause() { }

        public void ClearFrames() { m_listText.Clear(); }

        public void FlushMemory() { m_listText.Clear(); }

        public void Save(string filename, bool isDaily, bool lazy)
        {
            string path = Path.Combine(appDataPath, filename + ".gif");
            File.WriteAllBytes(path, BlankGif);
            Debug.Log("[gif] saved " + path);
        }

        public void ShareGIF(ShareType type, string filename, string shareText, loadGifFinishDel del)
        {
            Debug.Log("[gif] share " + filename + ".gif: " + shareText);
            if (del != null)
            {
                del();
            }
        }
    }
}
