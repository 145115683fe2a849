/*
 * Holds one search result for the two Y axes (positions and torques), plus direction, torque
 * average and a warm-up value. It is a data contract whose serializer preserves object references.
 * A copy constructor duplicates all eight members, and Equals compares them one by one.
 */
using ConetUI.ViewModel;
using System;
using System.Runtime.Serialization;

namespace Gantry.ViewModel
{
    [DataContract(IsReference = true)]
    public class SearchItem : ViewModelBase
    {
        public SearchItem()
        {

        }

        /// <summary>
        /// Copies every serialized member. A null argument throws NullReferenceException.
        /// </summary>
        public SearchItem(SearchItem searchItem)
        {
            PositionY1 = searchItem.PositionY1;
            PositionY2 = searchItem.PositionY2;
            TorqueY1 = searchItem.TorqueY1;
            TorqueY2 = searchItem.TorqueY2;
            Torque = searchItem.Torque;
            Direction = searchItem.Direction;
            TorqueAverage = searchItem.TorqueAverage;
            WarmUpDone = searchItem.WarmUpDone;
        }

        [DataMember]
        public int PositionY1 { get; set; }

        [DataMember]
        public int PositionY2 { get; set; }

        [DataMember]
        public double TorqueY1 { get; set; }

        [DataMember]
        public double TorqueY2 { get; set; }

        [DataMember]
        public double Torque { get; set; }

        [DataMember]
        public int Direction { get; set; }

        [DataMember]
        public double? TorqueAverage { get; set; }

        [DataMember]
        public int WarmUpDone { get; set; }

        /// <summary>
        /// Equality compares every stored field.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Comparing exact runtime types makes a derived instance unequal to a SearchItem with
            // the same fields.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var searchItem = (SearchItem)obj;
            if (PositionY1 != searchItem.PositionY1)
            {
                return false;
            }

            if (PositionY2 != searchItem.PositionY2)
            {
                return false;
            }

            // double.Equals treats NaN as equal to NaN, unlike ==.
            if (!Torque.Equals(searchItem.Torque))
            {
                return false;
            }

            if (!TorqueY1.Equals(searchItem.TorqueY1))
            {
                return false;
            }

            if (!TorqueY2.Equals(searchItem.TorqueY2))
            {
                return false;
            }

            if (Direction != searchItem.Direction)
            {
                return false;
            }

            // With nullable Equals, two nulls are equal, but null versus a value is not.
            if (!TorqueAverage.Equals(searchItem.TorqueAverage))
            {
                return false;
            }

            if (WarmUpDone != searchItem.WarmUpDone)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A constant hash stays consistent with Equals even though every member is mutable. Hashed
        /// collections then compare each item with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
