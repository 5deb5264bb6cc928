/*
 * Stand-in for the types library (Sellerix.Types).
 */
namespace Sellerix.Types.Structs;

public record struct Vector2<T>(T X, T Y);
