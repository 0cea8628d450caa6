namespace LorleZo {
	/// <summary>
	/// Kê khai khả năng các kiểu hiển thê của ToolbarItem: bao gồm 
	/// <para>1. Mặc định (Default), 2. Ảnh và Text, 3. Chỉ Hình ảnh, 4. Chỉ Text</para>
	/// </summary>
	public interface IDisplayStyle
	{
		 /// <summary>
		 /// Lets an item be switched between text, image or both.
		 /// </summary>
		 ToolbarItemDisplayStyle DisplayStyle {get; set;}
	}
}
