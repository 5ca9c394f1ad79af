/*
 * Root entry of a file-system tree that holds its CommTarget. Setting the target rebuilds Name
 * from the product name and target number.
 */
using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.APIextensions.FSIO_Client.FSIOitems.FSIOtree
{
    public class FSIOrootItem : FSIOitem
    {
        private CommTarget _Target;
        public CommTarget Target
        {
            set
            {
                _Target = value; 
                // The null-conditional chain turns any missing link into an empty segment instead
                // of throwing.
                Name = "Root : " + _Target?.Device?.DeviceDescriptor?.ProductName + " : " + _Target?.TargetNumber;
            }
            get
            {
                return _Target;
            }
           
        }

        public FSIOrootItem(CommTarget target)
        {
            Target = target;
        }
    }
}
