/*
 * Names and numbers a group of tabs. The parameterless constructor gives an empty name, number -1
 * and an empty Guid, while the named constructor draws a fresh Guid. Guid has no setter, so it
 * cannot change after construction.
 */
namespace MViewer.Классы.Пульт
{
    public class TabGroupClass
    {
        private string _name;
        private int _number;
        private System.Guid _guid;

        public string Name { get => _name; set => _name = value; }
        public int Number { get => _number; set => _number = value; }
        public System.Guid Guid => _guid;

        public TabGroupClass()
        {
            _name = string.Empty;
            _number = -1;
            _guid = System.Guid.Empty;
        }

        public TabGroupClass(string name, int number)
        {
            _name = name;
            _number = number;
            _guid = System.Guid.NewGuid();
        }
    }
}
