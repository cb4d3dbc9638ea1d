/*
 * Holds a read-only id and name pair set once in the constructor; ToString returns the name, so
 * anything formatting the item as text shows the name rather than the id.
 */
namespace IXTADOR.Basics
{
    public class ContactBankItem
    {
        private string id;
        private string name;

        public ContactBankItem(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public string Id
        {
            get
            {
                return id;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
