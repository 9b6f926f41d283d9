/*
 * Fixed palette of twenty resource-category colors, each hex code mapped to its Russian display
 * name. GetAllColors exposes just the codes.
 */
namespace IxneNia.Models.Resources
{
    /// <summary>
    /// Палитра цветов для категорий ресурсов
    /// </summary>
    public static class ResourceColorPalette
    {
        /// <summary>
        /// Keys are "#RRGGBB" codes and must stay unique, since the collection initializer throws
        /// on a duplicate key. readonly protects only the reference, not the contents.
        /// </summary>
        public static readonly Dictionary<string, string> Colors = new Dictionary<string, string>
        {
            { "#4CAF50", "Зелёный" },
            { "#FF9800", "Оранжевый" },
            { "#2196F3", "Синий" },
            { "#9C27B0", "Фиолетовый" },
            { "#F44336", "Красный" },
            { "#E91E63", "Розовый" },
            { "#673AB7", "Тёмно-фиолетовый" },
            { "#3F51B5", "Индиго" },
            { "#00BCD4", "Бирюзовый" },
            { "#009688", "Морская волна" },
            { "#8BC34A", "Салатовый" },
            { "#CDDC39", "Лайм" },
            { "#FFEB3B", "Жёлтый" },
            { "#FFC107", "Янтарный" },
            { "#FF5722", "Оранжево-красный" },
            { "#795548", "Коричневый" },
            { "#607D8B", "Серо-синий" },
            { "#9E9E9E", "Серый" },
            { "#455A64", "Тёмно-серый" },
            { "#263238", "Графит" }
        };

        public static List<string> GetAllColors()
        {
            // Returns a new list of the codes, so callers can change it without touching Colors.
            return new List<string>(Colors.Keys);
        }
    }
}
