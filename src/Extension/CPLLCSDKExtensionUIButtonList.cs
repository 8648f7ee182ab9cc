using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    // The rows of a button list, at most number, shown by name in the owner's Properties.
    public class CPLLCSDKExtensionUIButtonList
    {
        private readonly ICPLLCOwner owner;
        private readonly string item;
        private readonly int number;
        protected List<string[]> rows = new List<string[]>();

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int join, string item, int number)
        {
            this.owner = owner;
            this.item = item ?? "item";
            this.number = number;
        }

        // A row with no name shows as item and its number.
        protected string name(int index)
        {
            var row = rows[index];
            return row.Length > 0 && row[0] != string.Empty ? row[0] : $"{item} {index + 1}";
        }

        public void setItems(List<string[]> items)
        {
            rows = items.Take(number).ToList();
            owner.Properties["Items"] = Enumerable.Range(0, rows.Count).Select(name).ToArray();
        }

        public string[] getValues(int index)
        {
            return rows[index].Skip(1).ToArray();
        }

        // False when there is no such row.
        public virtual bool press(int index)
        {
            return index >= 0 && index < rows.Count;
        }
    }

    // A button list of which one row, the last pressed, is current.
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public string Current;

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int join, string item, int number) : base(owner, coverType, join, item, number) { }

        public override bool press(int index)
        {
            if (!base.press(index)) return false;
            Current = name(index);
            return true;
        }

        // Makes the row of that name current; an unknown mode leaves none.
        public void setMode(string mode)
        {
            Current = Enumerable.Range(0, rows.Count).Select(name).FirstOrDefault(candidate => candidate == mode);
        }
    }
}
