// Stand-in for the maker's VaultConnector secrets library and its OpenBao vault, which can't be had here.
// It keeps the secrets in environment variables: the secret at path psp/demo/LA/prod/url is VAULT_PSP_DEMO_LA_PROD_URL.
using System;
using VaultConnector.Models;

namespace VaultConnector.Models
{
  public enum VaultType
  {
    OpenBao
  }

  public enum VaultEnvironment
  {
    Prod
  }

  public enum VaultAuthMethod
  {
    EnvVariables
  }
}

namespace VaultConnector
{
  public static class SecretsConnector
  {
    private static bool initialized;

    public static void Initialize(VaultType vaultType, VaultEnvironment environment, VaultAuthMethod authMethod)
    {
      initialized = true;
    }

    public static string GetSecret(string path)
    {
      if (!initialized)
      {
        throw new InvalidOperationException("SecretsConnector.Initialize has not been called.");
      }
      return Environment.GetEnvironmentVariable("VAULT_" + path.Replace('/', '_').ToUpperInvariant());
    }
  }
}
