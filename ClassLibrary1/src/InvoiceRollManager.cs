using System;
using System.Collections.Generic;
using System.Linq;
using Alritec.FTaxBase;

namespace ClassLibrary1
{
    /// <summary>
    /// The card's invoice rolls (its invoice volumes). A roll's id is its invoice code followed by
    /// its first invoice number (8 digits).
    /// </summary>
    internal class InvoiceRollManager
    {
        private static InvoiceRollManager instance;

        public string errMsg = "";

        public static InvoiceRollManager getInstance()
        {
            return instance ?? (instance = new InvoiceRollManager());
        }

        private static string RollId(InvVolumeApp volume)
        {
            return volume.TypeCode + volume.HeadCode.ToString("00000000");
        }

        /// <summary>The roll of the card that holds this code and number, or null.</summary>
        private static InvVolumeApp RollOf(List<InvVolumeApp> rolls, string fpdm, string fphm)
        {
            uint number;
            if (rolls == null || !uint.TryParse(fphm, out number))
            {
                return null;
            }
            return rolls.Where(v => v.TypeCode == fpdm && v.HeadCode <= number).OrderByDescending(v => v.HeadCode).FirstOrDefault();
        }

        /// <summary>
        /// Selects a common paper invoice roll to issue from: 0 when it is on the card and holds
        /// the card's next common invoice, else errMsg says why.
        /// </summary>
        public int setCurrentInvoiceRoll(string rollId)
        {
            TaxCard taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
            List<InvVolumeApp> rolls = taxCard.GetInvStock();
            if (rolls == null || !rolls.Any(v => RollId(v) == rollId))
            {
                errMsg = "发票卷" + rollId + "不在税盘中";
                return 1;
            }
            InvCodeNum current = taxCard.GetCurrentInvCode(InvoiceType.common);
            InvVolumeApp roll = RollOf(rolls, current.InvTypeCode, current.InvNum);
            if (roll == null || RollId(roll) != rollId)
            {
                errMsg = "发票卷" + rollId + "不是税盘当前的发票卷";
                return 2;
            }
            errMsg = "";
            return 0;
        }

        /// <summary>The id of the roll that holds this invoice code and number: 0, or 1 when none does.</summary>
        public int getCurrentInvoiceRoll(int invoiceType, string fpdm, string fphm, out string rollId)
        {
            InvVolumeApp roll = RollOf(TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK).GetInvStock(), fpdm, fphm);
            rollId = roll == null ? "" : RollId(roll);
            return roll == null ? 1 : 0;
        }
    }
}
