using System.Collections.Generic;

namespace IxneNia.Definitions.Companys
{
    /// <summary>
    /// Класс для определения полей компании
    /// </summary>
    public class CompanyField
    {
        /// <summary>
        /// Отображаемое имя поля
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// Имя соответствующего поля в модели
        /// </summary>
        public string PropertyName { get; }

        public CompanyField(string label, string propertyName)
        {
            Label = label;
            PropertyName = propertyName;
        }
    }

    /// <summary>
    /// The table shows rows in this list's order. Each PropertyName must match a property name on
    /// the company model.
    /// </summary>
    public static class CompanyFieldDefinitions
    {
        /// <summary>
        /// Список полей для отображения в таблице
        /// </summary>
        public static readonly List<CompanyField> Fields = new()
        {
            new CompanyField("Название", "Name"),
            new CompanyField("ИНН", "INN"),
            new CompanyField("КПП", "KPP"),
            new CompanyField("ОГРН", "OGRN"),
            new CompanyField("Банк", "BankName"),
            new CompanyField("БИК", "BIK"),
            new CompanyField("Р/С", "CheckingAccount"),
            new CompanyField("К/С", "CorrespondentAccount")
        };
    }
}
