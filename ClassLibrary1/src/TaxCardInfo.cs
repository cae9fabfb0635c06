/*
 * A lazily created single instance opens the disk-type tax card once and caches its tax code and
 * machine number for the life of the process. If the card fails to open, taxCode stays "0" and
 * MachineCode stays 0 from then on, because the instance is never rebuilt.
 */
using Alritec.Framework.Plugin.Core;
using Alritec.FTaxBase;
using System;

namespace ClassLibrary1
{
    public interface ITaxCardInfo
    {
        string taxCode
        {
            get;
        }
        int MachineCode
        {
            get;
        }
    }

    public class TaxCardInfo : ITaxCardInfo
    {
        public string taxCode
        {
            get;
            private set;
        }

        public int MachineCode
        {

            get;
            private set;
        }

        private static TaxCardInfo instance;

        /// <summary>The card's tax code and machine number, read when first asked for.</summary>
        public static ITaxCardInfo GetInstance()
        {
            return instance ?? (instance = new TaxCardInfo());
        }

        private TaxCardInfo() {
            // A failed open prints a console message and sets the values to "0" and 0 instead of
            // throwing.
            taxCard = TaxCard.CreateInstance(CTaxCardType.TAX_CARD_TYPE_DISK);
            
            if (!taxCard.TaxCardOpen("12345678")) {

                Console.WriteLine("打开失败");
                taxCode = "0";
                MachineCode = 0;
                return;
            }
            taxCode = taxCard.TaxCode;
            MachineCode = taxCard.Machine;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this null does not overwrite the
        /// device set in the constructor.
        /// </summary>
        private TaxCard taxCard = null;
    }

}
