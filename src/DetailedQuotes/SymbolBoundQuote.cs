namespace DetailedQuotes
{
	using Avalanche = DalleZo.Avalanche;
	using ExpressionFunctions = DalleZo.Avalanche;
}
