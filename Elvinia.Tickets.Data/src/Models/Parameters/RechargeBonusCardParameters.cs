/*
 * Input for recharging the bonus card: the current balance and a list of recharge items.
 */
using System.Collections.Generic;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Models.Parameters
{
    public class RechargeBonusCardParameters
    {
        public BonusBalance BonusBalance { get; set; }

        public List<BonusCardRechargeItem> BonusCardRechargeItemsCollection { get; set; }
    }
}
