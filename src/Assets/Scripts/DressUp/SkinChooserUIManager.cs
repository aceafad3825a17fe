/*
 * Fits the skin colour grid on the start screen and toggles a dummy animator, playing a panel
 * animation when it toggles on. Start sizes the grid cells once, from the start screen's rect:
 * five rows of 3:4 cells fill most of its height, shrunk evenly when four columns would be wider
 * than the screen. Slide flips the animator's "isSize" flag. It plays the legacy Animation found
 * on the object tagged "Panel" only when the flag goes from false to true. The tag lookups run on
 * every call and keep the found object in the shared field g.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Assets.Scripts.DressUp
{
    public class SkinChooserUIManager : MonoBehaviour {

        [SerializeField]
        private Animator animDummy;
        [SerializeField]
        private GameObject _startScreen;
        [SerializeField]
        private GameObject startScrollView;

        private Animator animPanel;
        private GameObject g;
        private bool isClickPanel;
        private bool isClickDummy;
        private bool isMove;
        private Animation animat;
        [SerializeField]
        private Animation animatDummy;

        public GameObject startScreen
        {
            get { return _startScreen; }
            set { _startScreen = value; }
        }

        void Start()
        {
            RecalcSkinColorItemsSizes();
        }

        private void RecalcSkinColorItemsSizes()
        {
            float w = _startScreen.GetComponent<RectTransform>().rect.width;
            float h = _startScreen.GetComponent<RectTransform>().rect.height;
            // Only 91.6% of the start screen's height is given to the grid.
            h *= 0.916f;

         
            // Each cell is a fifth of 99% of that height, and its width is 90/120 of its height.
            // For a 600x1000 screen, h is 916, so the cell is about 136.0 x 181.4, and four
            // columns (544.1) fit without scaling.
            Vector2 size = new Vector2(h * 0.99f / 5f * 90f / 120f, h * 0.99f / 5f);
                if (size.x * 4f > w)
                {
                    // The y line must run first, because the x line changes size.x, which both
                    // lines use to compute the factor. With w = 500 the factor is 544.1/500 ≈
                    // 1.088, which gives a cell of about 125 x 166.7 and keeps the 3:4 shape.
                    size.y = size.y / (size.x * 4f / w);
                    size.x = size.x / (size.x * 4f / w);
                }
                // The horizontal gap is one full cell width. The vertical gap is 1% of the reduced
                // height.
                Vector2 spacing = new Vector2(size.x, 0.01f * h);
                startScrollView.GetComponent<GridLayoutGroup>().cellSize = size;
                startScrollView.GetComponent<GridLayoutGroup>().spacing = spacing;
            
        }

        void Update()
        {

        }

        public void Slide()
        {
            // The current flag is read first and then inverted, so the animation below plays only
            // when the flag was false and is now true.
            isClickDummy = animDummy.GetBool("isSize");
            animDummy.SetBool("isSize", !isClickDummy);

            if (!isClickDummy)
            {
                FindAnimation();
                animat.Play();
            }
        }

        private void FindAnimator()
        {
            g = GameObject.FindGameObjectWithTag("Panel");
            animPanel = g.GetComponent<Animator>();
        }

        private void FindAnimation()
        {
            g = GameObject.FindGameObjectWithTag("Panel");
            animat = g.GetComponent<Animation>();
        }

     
        /// <summary>
        /// animPanel is assigned only by FindAnimator, so FindAnimator must have run before this
        /// plays the named state.
        /// </summary>
        void SetAnimBack()
        {
            animPanel.Play("Panel Down Animation");
        }

       
    }
}
