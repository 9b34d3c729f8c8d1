// Stand-in for the configurator's object model (Configurer.CommonObjects.ProjectClasses): the
// configurator's clipboard of copied parameters, looked up by their Id.
using System.Collections.Generic;
using System.Linq;
using Configurer.CommonObjects.Interfaces;

namespace Configurer.CommonObjects.ProjectClasses
{
    public class Clipboard
    {
        private readonly List<IClipboardItem> _items = new List<IClipboardItem>();

        /// <summary>
        /// Replaces the clipboard's content with the given items.
        /// </summary>
        public void Copy(IEnumerable<IClipboardItem> items)
        {
            _items.Clear();
            if (items != null)
                _items.AddRange(items.Where(item => item != null));
        }

        /// <summary>
        /// The copied item whose Id equals id, or null.
        /// </summary>
        public IClipboardItem GetClipboardItemById(object id)
        {
            return id == null ? null : _items.FirstOrDefault(item => Equals(item.Id, id));
        }
    }
}
