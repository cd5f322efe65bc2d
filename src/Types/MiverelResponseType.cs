/*
 * Internal mirror of the Errors/Body JSON wrapper that some scripts emit.
 */
using System;

namespace Miverel.PowershellClient.Types
{
  [Serializable]
  internal class MiverelResponseType
    {
        public string[] Errors;
        public string Body;
    }
}
