/*
 * Serializable value type holding the login, password and domain credentials.
 */
using System;

namespace Miverel.PowershellClient;

[Serializable]
public struct AuthenticationSettings
{
  public string Login { get; set; }
  public string Password { get; set; }

  public string Domain { get; set; }
}
