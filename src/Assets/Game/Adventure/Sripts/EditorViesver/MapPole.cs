// A pole (group of levels) on the adventure map: shows its name and its star rating.
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Adventure.Sripts {
    internal class MapPole : MapItem {
        public Text levelName;
        public GameObject[] stars;
        public ParticleSystem[] starsParts;

        /// <summary>
        /// Shows the first N star objects, where N is the pole's minimum stars. The burst plays
        /// only for a star that goes from hidden to shown, so repeated refreshes don't replay it.
        /// </summary>
        internal override void SetStars(bool starFlash) {
            int count = StaticField<Menu_ADVENTURE>.get.GetMinStars(this.name);
            for(int i = 0; i < stars.Length; i++) {
                bool show = i < count;
                if(show && starFlash && !stars[i].activeSelf) { starsParts[i].Play(true); }
                stars[i].SetActive(show);
            }
        }
    }
}
