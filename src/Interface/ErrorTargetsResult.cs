/*
 * Pairs a list of communication targets with one error code, so a target listing and its outcome
 * come back as a single value.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.Interface
{
    public class ErrorTargetsResult
    {
        public List<CommTarget> targets;
        public ErrorCode error;

        public ErrorTargetsResult(List<CommTarget> targets, ErrorCode error)
        {
            this.targets = targets;
            this.error = error;
        }
    }
}
