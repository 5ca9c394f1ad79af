/*
 * Pairs one communication target with the error code of the operation on it, so both return as a
 * single value.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.Interface
{
    public class ErrorTargetResult
    {
        public CommTarget target;
        public ErrorCode error;

        public ErrorTargetResult(CommTarget target, ErrorCode error)
        {
            this.target = target;
            this.error = error;
        }
    }
}
