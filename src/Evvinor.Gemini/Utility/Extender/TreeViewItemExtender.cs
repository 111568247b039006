using System.Windows.Controls;

namespace Evvinor.Gemini.Utility.Extender
{
    /// <summary>
    /// Objeto para extender as funcionalidades do componente TreeViewItem
    /// </summary>
    internal static class TreeViewItemExtender
    {
        #region Methods

        /// <summary>
        /// Recurssivamente buscar o componente TreeViewItem na qual o item está vinculado
        /// </summary>
        /// <param name="parentItemContainerGenerator">Informações do elemento pai, nesse caso ele mesmo</param>
        /// <param name="itemCollection">Coleção de itens da árvore</param>
        /// <param name="item">Item da árvore onde deseja se selecionado</param>
        /// <returns>Instância do item encontrado, em não foi encontrado retorna nulo</returns>
        private static TreeViewItem ContainerFromItem(ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, object item)
        {
            //Iterar por todos os itens da coleção
            foreach (var currentItem in itemCollection)
            {
                //Capturar o item atual como TreeViewItem
                var currentContainer = parentItemContainerGenerator.ContainerFromItem(currentItem) as TreeViewItem;

                //Se o item atual for diferente de nulo
                if (currentContainer != null)
                {
                    //Capturar o item que foi selecionado como TrevViewItem
                    var currentContainerFromItem = currentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                    //Se o item que foi selecionado for diferente de nulo
                    if (currentContainerFromItem != null)
                    {
                        // The item is looked up in each generated child container before
                        // descending further, giving a breadth-first check at each level.
                        return currentContainerFromItem;
                    }

                    //Chamar o método novamente até encontrar o item que foi definido
                    var subContainer = ContainerFromItem(currentContainer.ItemContainerGenerator, currentContainer.Items, item);

                    //Se o sub container for diferente de nulo
                    if (subContainer != null)
                    {
                        return subContainer;
                    }
                }
            }

            // Null means the item is not in any realized container, and ClearSelection then leaves
            // the selection untouched.
            return null;
        }

        /// <summary>
        /// Buscar o TreeViewItem vinculado ao item informado
        /// </summary>
        /// <param name="treeView">Instância do TreeView</param>
        /// <returns>Retorna o TreeViewItem que foi encontrado</returns>
        private static TreeViewItem ContainerFromItem(this TreeView treeView, object item)
        {
            // Top-level items are found directly; only nested items need the recursive walk, which
            // sees only containers WPF has already generated, so collapsed or virtualized branches
            // yield null.
            var containerThatMightContainItem = treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            return containerThatMightContainItem ?? ContainerFromItem(treeView.ItemContainerGenerator, treeView.Items, item);
        }

        #endregion Methods

        /// <summary>
        /// Limpar a opção que está selecionado.
        /// Para forçar um evento de seleção é necessário limpar a seleção da opção, por isso criei esse método para limpar a seleção do TreeViewItem, caso não exista nenhum vinculado vai continuar nulo mesmo, mas é útil quando realmente existe algum TreeViewItem selecionado
        /// </summary>
        /// <param name="input">Componente que vai ser limpo a seleção</param>
        public static void ClearSelection(this TreeView input)
        {
            //Se foi selecionado algum item
            if (input.SelectedItem != null)
            {
                //Recuperar o item que foi selecionado e passado como parâmetro
                var treeViewItem = ContainerFromItem(input, input.SelectedItem);

                //Se foi encontrado o item na árvore
                if (treeViewItem != null)
                {
                    //Desmarcar o item que foi selecionado previamente, mas não remove a seleção do ListView vinculado a árvore na janela, item será selecionado em um novo evento gerado pelo Binding se existir
                    treeViewItem.IsSelected = false;
                }
            }
        }
    }
}
