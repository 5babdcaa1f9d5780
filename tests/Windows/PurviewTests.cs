using System.Collections.ObjectModel;
using LanraBex.Windows;
using Xunit;

namespace Tests.Windows
{
    public class PurviewTests
    {
        private static Purview Row(Purview parent)
        {
            Purview row = new Purview { ParentPurview = parent };
            row.PurviewValueList = new ObservableCollection<PurviewValueObject> { new PurviewValueObject { Owner = row, Index = 0, Value = false } };
            if (parent != null)
            {
                parent.PurviewList.Add(row);
            }
            return row;
        }

        [Fact]
        public void TickingAClassTicksItsPrivileges_APrivilegeSetsTheClassToAllNoneOrMixed()
        {
            Purview securityClass = Row(null);
            Purview read = Row(securityClass);
            Purview write = Row(securityClass);

            securityClass.PurviewValueList[0].Value = true;
            Assert.True(read.PurviewValueList[0].Value == true && write.PurviewValueList[0].Value == true);

            write.PurviewValueList[0].Value = false;
            Assert.Null(securityClass.PurviewValueList[0].Value);
            Assert.True(read.PurviewValueList[0].Value);

            read.PurviewValueList[0].Value = false;
            Assert.False(securityClass.PurviewValueList[0].Value);
        }
    }
}
