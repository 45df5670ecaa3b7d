namespace CalmeLio.Models;

/// <summary>
/// The signed-in account; every player API call and stream address carries its credentials.
/// </summary>
public sealed record Session(string Username, string Password);
