namespace IXTADOR.Basics
{
    public class ContactBankItem
    {
        private string level;
        private string filter;

        public ContactBankItem(string level, string filter)
        {
            this.level = level;
            this.filter = filter;
        }

        public string Level
        {
            get
            {
                return level;
            }
        }

        public string Filter
        {
            get
            {
                return filter;
            }
        }

        public override string ToString()
        {
            return this.filter;
        }
    }
}
