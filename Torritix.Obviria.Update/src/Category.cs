/*
 * Pairs a catalog category code with a display name, with fixed instances for the known codes.
 * Equality and hashing look only at the CategoryValue code, so a Category made by Create with a
 * known code but another name equals the matching static instance and hashes alike. Both fields
 * are data members, so code and name travel together.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Device category of a package: the catalog's code and its display name. Two categories are
    /// equal when their codes are, whatever their display names.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Category")]
    public struct Category
    {
        public static readonly Category Application = new Category(new CategoryValue("AP"), "Application");
        public static readonly Category Audio = new Category(new CategoryValue("AU"), "Audio");
        public static readonly Category Bios = new Category(new CategoryValue("BI"), "BIOS");
        public static readonly Category Chipset = new Category(new CategoryValue("CS"), "Chipset");
        public static readonly Category Firmware = new Category(new CategoryValue("FW"), "Firmware");
        public static readonly Category Input = new Category(new CategoryValue("IN"), "Input");
        public static readonly Category Network = new Category(new CategoryValue("NI"), "Network");
        public static readonly Category Storage = new Category(new CategoryValue("ST"), "Storage");
        public static readonly Category Video = new Category(new CategoryValue("VI"), "Video");

        /// <summary>
        /// The data contract serializer sets this field directly and bypasses the constructor; in
        /// default(Category) it is a default CategoryValue holding a null code.
        /// </summary>
        [DataMember(Name = "Value")]
        private CategoryValue _Value;

        [DataMember(Name = "Name")]
        private string _Name;

        public CategoryValue Value
        {
            get { return _Value; }
        }

        public string Name
        {
            get { return _Name; }
        }

        private Category(CategoryValue value, string name)
        {
            _Value = value;
            _Name = name;
        }

        public static Category Create(CategoryValue value, string name)
        {
            return new Category(value, name);
        }

        /// <summary>
        /// Uses only the code, so hashing matches Equals, which ignores the name.
        /// </summary>
        public override int GetHashCode()
        {
            return _Value.GetHashCode();
        }

        /// <summary>
        /// The as cast yields null for null or any non-Category object, so those compare false; for
        /// example Create(new CategoryValue("AU"), "Sound").Equals(Audio) is true.
        /// </summary>
        public override bool Equals(object obj)
        {
            Category? value = obj as Category?;

            return value.HasValue
                && _Value == value.Value._Value;
        }

        public override string ToString()
        {
            return _Name;
        }

        public static bool operator ==(Category left, Category right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Category left, Category right)
        {
            return !left.Equals(right);
        }
    }
}
