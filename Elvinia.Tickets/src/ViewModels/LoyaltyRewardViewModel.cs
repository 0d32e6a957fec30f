/*
 * Wraps a loyalty reward with flags for whether the user's points cover its cost and whether it
 * can be chosen.
 */
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.ViewModels
{
    public class LoyaltyRewardViewModel : ObservableObject
    {
        public LoyaltyReward Model { get; }

        public string Image => Model.Image;

        public string Name => Model.Name;

        public int PointsCost => Model.PointsCost;

        public bool HasEnoughPoints { get; }

        public bool IsEnabled { get; }

        public LoyaltyRewardViewModel(LoyaltyReward model, int bonusPoints, bool isBonusCardActive)
        {
            Model = model;

            var hasEnoughPoints = bonusPoints >= model.PointsCost;
            // Without an active card the reward is not marked as lacking points but stays
            // disabled: 50 points against a cost of 100 gives HasEnoughPoints true and IsEnabled
            // false; with an active card, both are false.
            HasEnoughPoints = !isBonusCardActive || hasEnoughPoints;
            IsEnabled = isBonusCardActive && hasEnoughPoints;
        }
    }
}
