/*
 * Car selection screen. Next and Prev cycle a static previewed id through 0..MaxSkin with
 * wraparound, and each step reloads that car's parameters and refreshes the skin preview, stat
 * bars, price and buttons. Purchases go through Shop. On disable, the previewed car becomes the
 * saved selection only if it is owned or free.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
    public class CarSelectionUI : MonoBehaviour
    {
        public CarSkin Preview;
        public Text PurchaseButtonText;
        public Text PriceText;

        public Text CoinsText;
        public Text BackButtonText;

        public Image AccelerationFillImage;
        public Image MaxSpeedFillImage;
        public Image BrakesFillImage;

        public int MaxSkin = 23;

        private CarParams m_PreviewedParams;

        private static int PreviewedCarId { get; set; }

        /// <summary>
        /// Persisted in PlayerPrefs and saved at once; defaults to car 0.
        /// </summary>
        public static int SelectedCarId
        {
            get
            {
                return PlayerPrefs.GetInt("skin", 0);
            }
            private set
            {
                PlayerPrefs.SetInt("skin", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Inspector context-menu helper that grants 100 coins.
        /// </summary>
        [ContextMenu("add money")]
        public void DebugAddMoney()
        {
            Shop.Coins += 100;
            UpdateUI();
        }

        void OnEnable()
        {
            Time.timeScale = 1;

            PreviewedCarId = SelectedCarId;
            Preview.ChangeSkin(PreviewedCarId);
            
            BackButtonText.text = "BACK";

            UpdateUI();
        }

        void OnDisable()
        {
            // Closing on a car that is neither owned nor free keeps the previous selection; this
            // relies on UpdateUI having loaded m_PreviewedParams in OnEnable.
            if (Shop.IsCarPurchased(PreviewedCarId) || m_PreviewedParams.Price == 0)
                SelectedCarId = PreviewedCarId;
        }

        public void Next()
        {
            PreviewedCarId += 1;
            // Wraps inclusively: with MaxSkin 23, ids cycle through the 24 values 0..23.
            if (PreviewedCarId > MaxSkin)
                PreviewedCarId = 0;
            Preview.ChangeSkin(PreviewedCarId);
            UpdateUI();
        }

        public void Prev()
        {
            PreviewedCarId -= 1;
            if (PreviewedCarId < 0)
                PreviewedCarId = MaxSkin;
            Preview.ChangeSkin(PreviewedCarId);
            UpdateUI();
        }

        public void Purchase()
        {
            Shop.PurchaseCar(PreviewedCarId);
            UpdateUI();
        }

        private void UpdateUI()
        {
            CoinsText.text = string.Format("COINS: {0}", Shop.Coins);

            m_PreviewedParams = CarParams.Load(PreviewedCarId);

            // Bars are full at the 2x maximum, so a 1.0 multiplier fills half and 0.5 fills a
            // quarter.
            AccelerationFillImage.fillAmount = m_PreviewedParams.AccelerationMultiplier / CarParams.MaxMultiplier;
            BrakesFillImage.fillAmount = m_PreviewedParams.BrakeMultiplier / CarParams.MaxMultiplier;
            MaxSpeedFillImage.fillAmount = m_PreviewedParams.MaxSpeedMultiplier / CarParams.MaxMultiplier;

            // Uses the same owned-or-free test as OnDisable, so the back button reads SELECT
            // exactly when leaving will commit this car.
            if (Shop.IsCarPurchased(PreviewedCarId) || m_PreviewedParams.Price == 0)
            {
                PurchaseButtonText.text = "OWNED";
                PurchaseButtonText.GetComponentInParent<Button>().interactable = false;
                BackButtonText.text = "SELECT";
            }
            else
            {
                BackButtonText.text = "CANCEL";

                // Buying is enabled only when coins cover the price.
                if (Shop.Coins >= m_PreviewedParams.Price)
                {
                    PurchaseButtonText.text = "PURCHASE";
                    PurchaseButtonText.GetComponentInParent<Button>().interactable = true;
                }
                else
                {
                    PurchaseButtonText.text = "NOT ENOUGH COINS";
                    PurchaseButtonText.GetComponentInParent<Button>().interactable = false;
                }
            }

            // A price of 0 or less shows as free.
            PriceText.text = m_PreviewedParams.Price > 0 ? string.Format("PRICE: {0} COINS", m_PreviewedParams.Price) : "PRICE: FREE";
        }
    }
}
