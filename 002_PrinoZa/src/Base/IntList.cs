/*
 * List of ints that adds an order-preserving merge without duplicates and a copy method.
 */
using System.Collections.Generic;

namespace PrinoZa.Base {
    public class IntList : List<int> {
        public IntList()
            : base() { }
        public IntList(IEnumerable<int> iList)
            : base(iList) { }

        /// <summary>
        /// Duplicates inside intList itself are also dropped after their first add.
        /// </summary>
        public void AddUniqueRange(IntList intList) {
            foreach (var next in intList)
                if (!Contains(next))
                    Add(next);
        }
        public IntList Clone() {
            return new IntList(this);
        }
    }
}
