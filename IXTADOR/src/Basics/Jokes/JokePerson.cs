/*
 * Three person kinds, numbered from zero: Myself, Anonimous, Person.
 */
namespace IXTADOR.Basics.Jokes
{
	public enum JokePerson
	{
		Myself,
		Anonimous,
		Person
	}
}
