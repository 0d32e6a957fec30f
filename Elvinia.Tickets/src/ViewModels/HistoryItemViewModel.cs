/*
 * Wraps a HistoryItem for one row of the history list. It exposes the type icon and name from
 * HistoryTypeHelper, the transaction date, and a one-line description. Description is rebuilt from
 * Model on each read by switching on the item type. Each case combines point counts, credit, movie
 * or item names with localized format strings from StringResources. Types with nothing to say
 * yield null.
 */
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using System;
using Elvinia.Tickets.Resources;

namespace Elvinia.Tickets.ViewModels
{
    public class HistoryItemViewModel
    {
        /// <summary>
        /// Never null-checked. The constructor accepts null, but every getter then throws
        /// NullReferenceException.
        /// </summary>
        public HistoryItem Model { get; }

        public HistoryItemType HistoryType => Model.Type;

        public string TypeIcon => HistoryTypeHelper.GetIcon(HistoryType);

        public string TypeName => HistoryTypeHelper.GetName(HistoryType);

        public string Description
        {
            get
            {
                string description;

                switch (HistoryType)
                {
                    case HistoryItemType.Sale:
                    case HistoryItemType.Top_Up:
                        // Starts from an empty string, not null, so Sale or Top_Up with nothing to
                        // show gives "".
                        description = string.Empty;

                        if (Model.PointsEarned > 0)
                        {
                            // The resource is concatenated with "+ " and ", " before formatting,
                            // so the count fills the resource's {0} placeholder and each piece
                            // ends in a separator.
                            description += string.Format("+ " + StringResources.LoyaltyPoints + ", ", Model.PointsEarned);
                        }

                        if (Model.StatusPointsEarned > 0)
                        {
                            description += string.Format("+ " + StringResources.StatusPoints + ", ", Model.StatusPointsEarned);
                        }

                        if (!string.IsNullOrEmpty(Model.MovieName))
                        {
                            // The movie name is appended without a trailing separator, so when it
                            // is present no trimming happens.
                            description += Model.MovieName;
                        }

                        // TrimEnd removes every trailing comma and space. For example,
                        // PointsEarned 50, no status points and no movie gives "+ <points>, ",
                        // which is trimmed to "+ <points>".
                        if (description.EndsWith(", "))
                        {
                            description = description.TrimEnd(',', ' ');
                        }
                        break;

                    case HistoryItemType.Voucher:
                    case HistoryItemType.Adjustment:
                        // Both types always show the earned count, even 0, followed by ItemName.
                        // There is no separator trimming in this case.
                        description = string.Format("+ " + StringResources.LoyaltyPoints + ", " + Model.ItemName, Model.PointsEarned);
                        break;

                    case HistoryItemType.Credit:
                        // Null unless Credit is positive. Otherwise the value is formatted as a
                        // price with a "+" prefix.
                        description = Model.Credit > 0 ? $"+{CurrencyFormatter.Instance.FormatPrice(Model.Credit)}" : null;
                        break;

                    case HistoryItemType.Redeem:
                        // Mirrors the Sale case, but uses a "- " prefix, the redeemed counts, and
                        // ItemName in place of the movie name.
                        description = string.Empty;

                        if (Model.PointsRedeemed > 0)
                        {
                            description += string.Format("- " + StringResources.LoyaltyPoints + ", ", Model.PointsRedeemed);
                        }

                        if (Model.StatusPointsRedeemed > 0)
                        {
                            description += string.Format("- " + StringResources.StatusPoints + ", ", Model.StatusPointsRedeemed);
                        }

                        if (!string.IsNullOrEmpty(Model.ItemName))
                        {
                            description += Model.ItemName;
                        }

                        if (description.EndsWith(", "))
                        {
                            description = description.TrimEnd(',', ' ');
                        }
                        break;

                    case HistoryItemType.Expiration:
                        // Expiration reads the redeemed fields as the expired amounts. It picks
                        // the combined, loyalty-only or status-only resource by which counts are
                        // positive, and gives null when neither is.
                        if (Model.PointsRedeemed > 0 && Model.StatusPointsRedeemed > 0)
                        {
                            description = string.Format(StringResources.LoyaltyStatusPointsExpired,
                                Model.PointsRedeemed, Model.StatusPointsRedeemed);
                        }
                        else if (Model.PointsRedeemed > 0 && Model.StatusPointsRedeemed <= 0)
                        {
                            description = string.Format(StringResources.LoyaltyPointsExpired,
                                Model.PointsRedeemed);
                        }
                        else if (Model.PointsRedeemed <= 0 && Model.StatusPointsRedeemed > 0)
                        {
                            description = string.Format(StringResources.StatusPointsExpired,
                                Model.StatusPointsRedeemed);
                        }
                        else
                        {
                            description = null;
                        }
                        break;

                    case HistoryItemType.Refund:
                        // Uses the same three-way choice as Expiration, but with the earned
                        // counts. For example, earned 30 with 0 status points uses
                        // LoyaltyPointsAdded with 30.
                        if (Model.PointsEarned > 0 && Model.StatusPointsEarned > 0)
                        {
                            description = string.Format(StringResources.LoyaltyStatusPointsAdded,
                                Model.PointsEarned, Model.StatusPointsEarned);
                        }
                        else if (Model.PointsEarned > 0 && Model.StatusPointsEarned <= 0)
                        {
                            description = string.Format(StringResources.LoyaltyPointsAdded,
                                Model.PointsEarned);
                        }
                        else if (Model.PointsEarned <= 0 && Model.StatusPointsEarned > 0)
                        {
                            description = string.Format(StringResources.StatusPointsAdded,
                                Model.StatusPointsEarned);
                        }
                        else
                        {
                            description = null;
                        }
                        break;

                    default:
                        // Types without a case have no description, so the row can show just the
                        // icon and name.
                        description = null;
                        break;

                }

                return description;
            }
        }

        public DateTime Date => Model.TransactionDate.DateTime;


        public HistoryItemViewModel(HistoryItem model)
        {
            Model = model;
        }
    }
}
