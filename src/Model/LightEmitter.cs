/*
 * Light emitter shapes form a closed set of nested records compared by value; their sizes default
 * to 0, and Point has none.
 */
namespace ElraLor.LiveSync.Revit.Model;

public abstract record LightEmitter
{
	public record Circle : LightEmitter
	{
		public double Radius { get; init; } = 0.0;
	};

	public record Rectangle : LightEmitter
	{
		public double Length { get; init; } = 0.0;
		public double Width { get; init; } = 0.0;
	};

	public record Line : LightEmitter
	{
		public double Length { get; init; } = 0.0;
	};

	public record Point : LightEmitter;
};
