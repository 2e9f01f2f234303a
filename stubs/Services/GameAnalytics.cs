// Stand-in for the GameAnalytics service and its remote config ("command center"): remote values
// can't be fetched here, so after Initialize it becomes ready on the next frame, raises
// OnCommandCenterUpdatedEvent once and answers each key with its default.
using System;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public class GameAnalytics : MonoBehaviour
    {
        private static bool mInitialized;
        private static bool mReady;

        public static event Action OnCommandCenterUpdatedEvent;

        static GameAnalytics()
        {
            EngineHost.Resetting += () =>
            {
                mInitialized = false;
                mReady = false;
                OnCommandCenterUpdatedEvent = null;
            };
        }

        public static void Initialize()
        {
            ServiceHost.Print("GameAnalytics", "Initialize");
            if (mInitialized)
            {
                return;
            }
            mInitialized = true;
            ServiceHost.Later(1, () =>
            {
                mReady = true;
                OnCommandCenterUpdatedEvent?.Invoke();
            });
        }

        public static bool IsCommandCenterReady() => mReady;

        public static string GetCommandCenterValueAsString(string key, string defaultValue) => defaultValue;

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            ServiceHost.Print("GameAnalytics", "NewBusinessEventGooglePlay", currency, amount, itemType, itemId, cartType, receipt, signature);
        }
    }
}
