/*
 * Stores coins and owned cars in PlayerPrefs. A purchase goes through only when the balance covers
 * the car's price; it then deducts the price and marks the car, saving after each write.
 */
using UnityEngine;

namespace CarSoccer
{
    public class Shop
    {
        public static void PurchaseCar(int id)
        {
            int price = CarParams.Load(id).Price;
            if(Coins < price)
                return;
            Coins -= price;
            SetCarPurchased(id);
        }

        static void SetCarPurchased(int id)
        {
            PlayerPrefs.SetInt("p_" + id,1);
            PlayerPrefs.Save();
        }

        public static bool IsCarPurchased(int id)
        {
            // GetInt returns 0 for a missing key, so a car never bought reads as not purchased.
            return PlayerPrefs.GetInt("p_" + id) != 0;
        }

        public static int Coins
        {
            get { return PlayerPrefs.GetInt("coins"); }
            set
            {
                PlayerPrefs.SetInt("coins",value);
                PlayerPrefs.Save();
            }
        }
    }
}
