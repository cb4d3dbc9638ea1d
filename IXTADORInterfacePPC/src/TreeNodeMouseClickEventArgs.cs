using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Аргумент события нажатия на узел дерева.
    /// </summary>
    public class TreeNodeMouseClickEventArgs : MouseEventArgs
    {
        private TreeNode nodeValue;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="node">Нажатый узел</param>
        /// <param name="button">Нажатая мышиная кнопка</param>
        /// <param name="clicks">Количество нажатий</param>
        /// <param name="x">X-координата точки нажатия</param>
        /// <param name="y">Y-координата точки нажатия</param>
        public TreeNodeMouseClickEventArgs(TreeNode node, MouseButtons button, int clicks, int x, int y)
            : base(button, clicks, x, y, 0)
        {
            // The base wheel delta is always 0. Node may be null and can be replaced after
            // construction.
            nodeValue = node;
        }

        /// <summary>
        /// Узел на котором произошло событие, или null в противном случае.
        /// </summary>
        public TreeNode Node
        {
            get
            {
                return nodeValue;
            }

            set
            {
                nodeValue = value;
            }
        }

        /// <summary>
        /// Форматирование вывода
        /// </summary>
        public override string ToString()
        {
            // When there is no node, the Node entry is formatted from a null text, which
            // string.Format renders as empty.
            return string.Format("TreeNodeMouseClickEventArgs\r\n\tNode: {0}\r\n\tButton: {1}\r\n\tX: {2}\r\n\tY: {3}",
                this.nodeValue != null ? this.nodeValue.Text : null, this.Button.ToString(), this.X, this.Y);
        }


    }
}
