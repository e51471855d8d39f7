public enum Strategy
{
	Equal,
	Priority
}
