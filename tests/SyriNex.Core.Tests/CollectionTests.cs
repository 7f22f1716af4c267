/*
 * Exercises ConcurrentList and ConcurrentObservableCollection: the contents after edits, that a
 * writer on another thread waits while an enumeration is open, and the action, order, count and
 * indexes carried by each CollectionChanged event.
 */
using System.Collections.Specialized;
using Xunit;

namespace SyriNex.Core.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void ConcurrentListHoldsItsItemsAndBlocksWritersWhileEnumerated()
        {
            ConcurrentList<int> xList = new ConcurrentList<int>();
            xList.AddRange(new[] { 1, 2, 3 });
            xList.Insert(0, 0);
            xList.Remove(2);
            // AddRange gives 1,2,3, Insert(0, 0) gives 0,1,2,3, and Remove(2) takes the value 2,
            // leaving 0,1,3.
            Assert.Equal(3, xList.Count);
            Task xAdd = null;
            foreach (int i in xList)
            {
                if (xAdd != null) continue;
                xAdd = Task.Run(() => xList.Add(9));
                // While the foreach still holds the enumerator, the Add must not finish within 100
                // ms.
                Assert.False(xAdd.Wait(100));
            }
            // Once the loop ends the Add goes through and 9 lands after 3.
            Assert.True(xAdd.Wait(5000));
            Assert.Equal(new[] { 0, 1, 3, 9 }, xList.ToArray());
        }

        [Fact]
        public void ConcurrentObservableCollectionAnnouncesEachChange()
        {
            ConcurrentObservableCollection<string> xCollection = new ConcurrentObservableCollection<string>();
            List<string> lsEvents = new List<string>();
            // Count is read inside the handler, so each entry shows the size after the change.
            xCollection.CollectionChanged += (s, e) => lsEvents.Add(e.Action + ":" + xCollection.Count);
            xCollection.Add("a");
            xCollection.Add("b");
            xCollection[1] = "c";
            xCollection.Remove("a");
            Assert.Equal(new[] { "c" }, xCollection.ToArray());
            xCollection.Clear();
            Assert.Equal(new[] { "Add:1", "Add:2", "Replace:2", "Remove:1", "Reset:0" }, lsEvents);
        }

        [Fact]
        public void ConcurrentObservableCollectionGivesTheIndexOfInsertAndRemoveAt()
        {
            ConcurrentObservableCollection<string> xCollection = new ConcurrentObservableCollection<string>();
            xCollection.Add("a");
            List<int> liIndexes = new List<int>();
            xCollection.CollectionChanged += (s, e) => liIndexes.Add(e.Action == NotifyCollectionChangedAction.Add ? e.NewStartingIndex : e.OldStartingIndex);
            xCollection.Insert(0, "b");
            // After Insert(0, "b") the order is b, a, so RemoveAt(1) takes "a" and reports index
            // 1.
            xCollection.RemoveAt(1);
            Assert.Equal(new[] { 0, 1 }, liIndexes);
        }
    }
}
