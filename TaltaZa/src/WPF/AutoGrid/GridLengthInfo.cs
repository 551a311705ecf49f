/*
 * Mutable holder pairing a GridLength with a SharedSizeGroup name through plain get/set
 * properties; it does no validation, and the group name stays null until assigned.
 */
using System.Windows;

namespace TaltaZa.WPF.AutoGrid
{
    /// <summary>
    /// 作为GridLength的额外信息携带，适用于多个参与SharedSizeGroup的地方
    ///     例如ItemsControl中，TextBlock的wid如果设定为100，就不能自动适应文本的长度
    ///     而GridLength的Auto只能计算，不能改变尺寸
    ///     此类包含一个SharedSizeGroup
    /// </summary>
    public class GridLengthInfo
    {
        private GridLength _length;

        public GridLength Length { get { return _length; }set { _length = value; } }

        private string _sharedSizeGroup;

        public string SharedSizeGroup { get { return _sharedSizeGroup; } set { _sharedSizeGroup = value; } }
    }
}
