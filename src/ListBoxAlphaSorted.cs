using System;
using System.Linq;
using System.Windows.Forms;

namespace DungeonMans
{
    public class ListBoxAlphaSorted : ListBox
    {
        public ListBoxAlphaSorted()
        {
        }

        protected override void Sort()
        {
            if (this.Items.Count <= 1)
            {
                return;
            }
            bool doSort;
            do
            {
                int i = this.Items.Count - 1;
                doSort = false;
                while (i > 0)
                {                    
                    string thisOne = this.Items[i].ToString();
                    string thatOne = this.Items[i - 1].ToString();
                    int compareTo = dmUtilities.CompareStringsAlphabetic(thisOne, thatOne);
                    if (compareTo == -1)
                    {
                        System.Object swapper = this.Items[i];
                        this.Items[i] = this.Items[i - 1];
                        this.Items[i - 1] = swapper;
                        doSort = true;
                    }
                    i--;
                }
            } while (doSort);
        }
    }
}
